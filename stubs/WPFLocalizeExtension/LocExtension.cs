// Stands in for WPFLocalizeExtension's LocExtension (WPFLocalizeExtension.Extensions, the
// {lex:Loc Key} markup extension), which no registry serves: binds the target to the key's text,
// read again whenever LocalizeDictionary.Instance.Culture changes.
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Extensions
{
    [MarkupExtensionReturnType(typeof(object))]
    public class LocExtension : MarkupExtension
    {
        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The whole Key is the resource key; the library's "assembly:dictionary:key" form is
            // not split here.
            var binding = new Binding("Value") { Source = new LocText(Key), Mode = BindingMode.OneWay };
            return binding.ProvideValue(serviceProvider);
        }

        private class LocText : INotifyPropertyChanged
        {
            private readonly string key;

            public LocText(string key)
            {
                this.key = key;
                LocalizeDictionary.Instance.CultureChanged += (sender, e) =>
                {
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                };
            }

            public string Value
            {
                get { return ResxLocalizationProvider.GetString(key, LocalizeDictionary.Instance.Culture); }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
