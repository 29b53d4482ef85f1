<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="listproductretaildata.aspx.cs" Inherits="listProductRetailData" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <meta charset="utf-8" />
    <title>Product Retail</title>
</head>
<body>
    <asp:Label ID="lbProductTable" runat="server" />
    <asp:Label ID="lbError" runat="server" />
</body>
</html>
