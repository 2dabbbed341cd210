<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SyncDoc.aspx.cs" Inherits="DataUploader.SyncDoc" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>SyncDoc</title>
</head>
<body>
	<form id="form1" runat="server">
		<asp:Label ID="lblOut" runat="server" />
		<br />
		<asp:HyperLink ID="hlHome" runat="server" NavigateUrl="Default.aspx" Text="Home" />
	</form>
</body>
</html>
