<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ResyncLastDocs.aspx.cs" Inherits="DataUploader.ResyncLastDocs" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>ResyncLastDocs</title>
</head>
<body>
	<form id="form1" runat="server">
		<asp:Label ID="lblOut" runat="server" />
	</form>
</body>
</html>
