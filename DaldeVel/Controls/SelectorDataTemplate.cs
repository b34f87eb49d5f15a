/*
 * Chooses a template per chat message: items that are not Mensagem get none, messages with Local
 * set get TextIn and the rest get TextOut.
 */
using Xamarin.Forms;
using DaldeVel.Models;

namespace DaldeVel.Controls
{
    public class SelectorDataTemplate : DataTemplateSelector
    {
        readonly DataTemplate textInDataTemplate;
        readonly DataTemplate textOutDataTemplate;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var chatItem = item as Mensagem;

            if (chatItem == null)
            {
                return null;
            }else if (!chatItem.Local) 
            {
                return textOutDataTemplate;
            }

            return textInDataTemplate;
        }


        public SelectorDataTemplate()
        {
            // Both templates are created once here and returned for every item, not rebuilt per
            // call.
            textInDataTemplate = new DataTemplate(typeof(TextIn));
            textOutDataTemplate = new DataTemplate(typeof(TextOut));
        }
    }
}
