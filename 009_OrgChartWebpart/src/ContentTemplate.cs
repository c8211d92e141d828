using System.Web.UI;
using System.Web.UI.WebControls;
namespace OrgChart_Webpart
{
    /// <summary>
    /// Test content template.
    /// 
    /// </summary>
    public class ContentTemplate : ITemplate
    {
        #region ITemplate Members

        /// <summary>
        /// Function to Instaniate 'Container' control with the controls in the
        /// template.
        /// </summary>
        /// <param name="container"></param>
        void ITemplate.InstantiateIn(Control container)
        {
            // The button is never added to the container, so the template renders nothing.
            Button TestButton = new Button();
            TestButton.Text = "I'm in CT";
        }

        #endregion
    }
}
