namespace DataUploader
{
	public partial class Default
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;

		protected global::System.Web.UI.WebControls.TextBox txtAnno;

		protected global::System.Web.UI.WebControls.TextBox txtDoc;

		protected global::System.Web.UI.WebControls.Button btnUpload;
	}
}
