namespace DataUploader
{
	public partial class FullSync
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;

		protected global::System.Web.UI.WebControls.Label lblOut;
	}
}
