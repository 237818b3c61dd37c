using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALTETOR.Helper
{
    /// <summary>
    /// {helper:Translate Key} binds to the text of the key, so it follows a change of language.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding($"[{Text}]", BindingMode.OneWay, Converter, ConverterParameter, source: TranslateManager.Instance);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
