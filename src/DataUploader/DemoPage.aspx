<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DemoPage.aspx.cs" Inherits="DataUploader.DemoPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>DemoPage</title>
</head>
<body>
	<form id="form1" runat="server">
		<a href="FullSync.aspx?DemoMode=true">FullSync (demo)</a>
		<br />
		<a href="ResyncLastDocs.aspx?DemoMode=true">ResyncLastDocs (demo)</a>
	</form>
</body>
</html>
