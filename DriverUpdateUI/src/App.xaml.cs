using System;
using System.Windows;

namespace DriverUpdateUI
{
    ///
    /// <summary>Interaction logic for App.xaml</summary>
    ///
    public partial class App
    {
        /// <summary>
        /// Replaces the skin with the resource dictionary compiled at skinDictionaryUri.
        /// </summary>
        public void ApplySkin(Uri skinDictionaryUri)
        {
            var skin = (ResourceDictionary)LoadComponent(skinDictionaryUri);
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(skin);
        }
    }
}
