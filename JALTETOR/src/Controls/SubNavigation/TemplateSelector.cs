/*
 * Chooses the DataTemplate for each sub-navigation item from three templates, which are assigned
 * from outside through the public properties.
 */
using Xamarin.Forms;

namespace JALTETOR.Controls.SubNavigation
{
    public class TemplateSelector : DataTemplateSelector
    {
        public DataTemplate FirstMenuHeadlineTemplate { get; set; }
        public DataTemplate MenuHeadlineTemplate { get; set; }
        public DataTemplate MenuItemTemplate { get; set; }

        private bool HasHeadlines { get; set; }

        /// <summary>
        /// Neither item nor container is inspected, so the result depends only on HasHeadlines and
        /// is the same for every item.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // With HasHeadlines false, every item gets MenuItemTemplate.
            if (HasHeadlines)
            {
                return FirstMenuHeadlineTemplate;
            }
            return HasHeadlines ? MenuHeadlineTemplate : MenuItemTemplate;
        }
    }
}
