namespace DataUploader
{
	public partial class SyncDoc
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;

		protected global::System.Web.UI.WebControls.Label lblOut;

		protected global::System.Web.UI.WebControls.HyperLink hlHome;
	}
}
