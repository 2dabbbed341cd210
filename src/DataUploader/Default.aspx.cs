/*
 * Shows a form for a document code and a year, which on first load are preset to the current year
 * and a fixed code. The upload button sends the browser to SyncDoc.aspx with both values in the
 * query string, but only when the code box is not blank.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DataUploader
{
	public partial class Default : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				anno = DateTime.Now.Year;
				DOC = "OC000000";
			}
		}

		protected void btnUpload_Click(object sender, EventArgs e)
		{
			caricaDoc();
		}

		//PROPERTIES
		public int anno
		{
			get
			{
				int _a = DateTime.Now.Year;
				// Text that isn't an integer, such as "abc", falls back to the current year, so
				// the getter never throws.
				try
				{
					_a = Convert.ToInt32(txtAnno.Text.Trim());
				}
				catch { }
				return _a;
			}
			set
			{
				txtAnno.Text = value.ToString();
			}
		}

		public string DOC
		{
			get
			{
				string _DOC = "";
				try
				{
					_DOC = txtDoc.Text.Trim();
				}
				catch { }
				return _DOC;
			}
			set
			{
				txtDoc.Text = value;
			}
		}

		//GENERIC METHODS
		private void caricaDoc()
		{
			if(txtDoc.Text.Trim() != "")
				Response.Redirect(String.Format("SyncDoc.aspx?DOC={0}&Anno={1}", DOC, anno));
		}
	}
}
