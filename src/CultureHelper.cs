using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Resources;
using System.Globalization;
using System.Threading;
using AU3500_FWUpdater.Properties;
using static AU3500_FWUpdater.Config;

namespace AU3500_FWUpdater
{
    public static class CultureHelper
    {
        private static readonly Resources _resources = new Resources();
        /// <summary>
        /// The Select is deferred, so GetProperties runs again each time TranslateToKey walks this
        /// sequence.
        /// </summary>
        private static readonly IEnumerable<string> _resourcePropertyNames = _resources.GetType().GetProperties().Select(prop => prop.Name);
        private static Dictionary<object, Action> _langSubscribers = new Dictionary<object, Action>();
        private static CultureInfo _cultureInfo;

        /// <summary>
        /// extension method for strings to reference a key in the Resources
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Translate(this string key)
        {
            if (key == null || key.Equals(String.Empty))
            {
                Log("Translate Error - key" + key + " is null or empty");
                return "";
            };
            // The static property is read with the culture last set through SetCulture. A missing
            // key and an empty key both give "".
            var prop = _resources.GetType().GetProperty(key)?.GetValue(null);
            if (prop == null)
            {
                Log("no value to match the key " + key + " ");
                return "";
            }
            return prop.ToString();
        }

        /// <summary>
        /// Translate any UI with a custom function
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="key"></param>
        /// <param name="translateAction"></param>
        public static void TranslateItem<T>(
            T instance,
            string key, Action<T, String> translateAction)
        {
            if (instance == null || key == null || key.Equals(String.Empty))
            {
                Log($"Translate Error - item{instance} or key{key} is null or empty");
                return;
            }
            translateAction.Invoke(instance, key);
        }

        /// <summary>
        /// Tranlate resource back to the key
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string TranslateToKey(this string value)
        {
            var culturesList = new List<string> {
             "en",
             "zh-TW",
             "zh-CN",
            };
            var resourceMgr = (ResourceManager)_resources.GetType().GetProperty("ResourceManager").GetValue(null);
            foreach (var culture in culturesList)
            {
                var cultureInfo = new CultureInfo(culture);
                foreach (var propName in _resourcePropertyNames)
                {
                    // The cultures are tried in list order and the first property whose text
                    // matches wins, so text shared by two keys maps to the earlier key. No match
                    // returns "".
                    if (resourceMgr.GetString(propName, cultureInfo) == value)
                        return propName;
                }
            }
            return "";
        }

        #region Hook up the INotifyPropChanged to easily refresh all GUI elements
        /// <summary>
        /// Subscribe to language refresh from GUI window
        /// Use GUI as source instead of UserControl
        /// </summary>
        /// <param name="subscriber"></param>
        /// <param name="iNotifyPropAction"></param>
        public static void CultureSubscribe(object subscriber, Action iNotifyPropAction)
        {
            // Dictionary.Add throws if the same subscriber is added twice, so each subscriber must
            // unsubscribe before subscribing again.
            _langSubscribers.Add(subscriber, iNotifyPropAction);
        }

        public static void CultureUnSubscribe(object subscriber)
        {
            // Removing a subscriber that was never added does nothing.
            _langSubscribers.Remove(subscriber);
        }
        #endregion

        #region Basic usage functions
        public static void SetCulture(string culture)
        {
            //sets the Resources File culture
            _cultureInfo = new CultureInfo(culture);
            // This culture drives which resx the generated properties read. The thread cultures
            // below affect only the calling thread.
            Properties.Resources.Culture = _cultureInfo;

            //(optional) sets the main Thread Current, UICulture
            Thread.CurrentThread.CurrentCulture = _cultureInfo;
            Thread.CurrentThread.CurrentUICulture = _cultureInfo;
        }

        public static string GetCultureName()
        {
            // SetCulture must have run first, or _cultureInfo is null here.
            return _cultureInfo.Name;
        }

        public static object GetResource()
        {
            return _resources;
        }


        /// <summary>
        /// Force WPF GUI to refresh the resource
        /// All inserted elements should use DynamicResource
        /// </summary>
        public static void RefreshAllProp()
        {
            // Subscriber actions run before the "resource" provider is refreshed.
            foreach (var langs in _langSubscribers.Values)
            {
                langs.Invoke();
            }

            // FindResource throws if the "resource" key is absent. The ?. only covers a missing
            // Application.
            var resource = (DataSourceProvider)Application.Current?.FindResource("resource");
            resource?.Refresh();
        }

        #endregion
    }
}
