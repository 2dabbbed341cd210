namespace DataUploader
{
    public partial class DemoPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
