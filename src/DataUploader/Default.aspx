<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="DataUploader.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>DataUploader</title>
</head>
<body>
	<form id="form1" runat="server">
		Anno: <asp:TextBox ID="txtAnno" runat="server" />
		Documento: <asp:TextBox ID="txtDoc" runat="server" />
		<asp:Button ID="btnUpload" runat="server" Text="Carica" OnClick="btnUpload_Click" />
	</form>
</body>
</html>
