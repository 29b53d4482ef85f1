<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="addproductretaildata.aspx.cs" Inherits="addProductRetailData" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>Product Retail</title>
</head>
<body>
    <form id="form1" runat="server">
    <asp:ScriptManager runat="server" />
    <asp:Label ID="lbPermission" runat="server" />
    <div id="chkPermission" runat="server">
        <table id="tbProduct" runat="server">
            <tr>
                <td><asp:Label ID="Label1" runat="server" /></td>
                <td><asp:TextBox ID="txtProductCode" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="txtProductCode" ErrorMessage="Please enter the product code" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label2" runat="server" /></td>
                <td><asp:TextBox ID="txtProductName" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtProductName" ErrorMessage="Please enter the product name" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label4" runat="server" /></td>
                <td><asp:TextBox ID="txtProductPrice" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="txtProductPrice" ErrorMessage="Please enter the product price" />
                    <asp:RegularExpressionValidator ID="regularExpressionValidator" runat="server" ControlToValidate="txtProductPrice" ValidationExpression="^[0-9,]*\.?[0-9]*$" ErrorMessage="Price must be a number" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label3" runat="server" /></td>
                <td><asp:TextBox ID="txtProductBarcode" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtProductBarcode" ErrorMessage="Please enter the product barcode" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label5" runat="server" /></td>
                <td><asp:DropDownList ID="ddListProductGroup" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddListProductGroup_SelectedIndexChanged" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label7" runat="server" /></td>
                <td><asp:DropDownList ID="ddListProductDept" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label28" runat="server" /></td>
                <td><asp:RadioButtonList ID="radioVatType" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label27" runat="server" /></td>
                <td><asp:RadioButtonList ID="radioProductType" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label31" runat="server" /></td>
                <td><asp:RadioButtonList ID="radioServiceCharge" runat="server" /></td>
            </tr>
        </table>
        <table id="tbMaterial" runat="server">
            <tr>
                <td><asp:Label ID="Label30" runat="server" /></td>
                <td colspan="5"><asp:TextBox ID="txtMaterialCode" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label6" runat="server" /></td>
                <td colspan="5"><asp:DropDownList ID="ddListMaterialGroup" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddListMaterialGroup_SelectedIndexChanged" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label8" runat="server" /></td>
                <td colspan="5"><asp:DropDownList ID="ddListMaterialDept" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label9" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitSmall" runat="server" /></td>
                <td><asp:Label ID="Label10" runat="server" Text="Ratio" /></td>
                <td><asp:TextBox ID="txtUnitSmallRatio" runat="server" Text="1" />
                    <asp:Label ID="lbUnitSmall" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="txtUnitSmall" ErrorMessage="Please enter the small unit" />
                    <asp:RegularExpressionValidator ID="regularExpressionValidator1" runat="server" ControlToValidate="txtUnitSmallRatio" ValidationExpression="^[0-9,]*\.?[0-9]*$" ErrorMessage="Ratio must be a number" /></td>
                <td><asp:Label ID="Label11" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitSmallBarcode" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label12" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLarge1" runat="server" /><input type="hidden" id="hdLarge1" runat="server" /></td>
                <td><asp:Label ID="Label13" runat="server" Text="Ratio" /></td>
                <td><asp:TextBox ID="txtUnitLargeRatio1" runat="server" />
                    <asp:RegularExpressionValidator ID="regularExpressionValidator2" runat="server" ControlToValidate="txtUnitLargeRatio1" ValidationExpression="^[0-9,]*\.?[0-9]*$" ErrorMessage="Ratio must be a number" /></td>
                <td><asp:Label ID="Label14" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLargeBarcode1" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label15" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLarge2" runat="server" /><input type="hidden" id="hdLarge2" runat="server" /></td>
                <td><asp:Label ID="Label16" runat="server" Text="Ratio" /></td>
                <td><asp:TextBox ID="txtUnitLargeRatio2" runat="server" />
                    <asp:RegularExpressionValidator ID="regularExpressionValidator3" runat="server" ControlToValidate="txtUnitLargeRatio2" ValidationExpression="^[0-9,]*\.?[0-9]*$" ErrorMessage="Ratio must be a number" /></td>
                <td><asp:Label ID="Label17" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLargeBarcode2" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label18" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLarge3" runat="server" /><input type="hidden" id="hdLarge3" runat="server" /></td>
                <td><asp:Label ID="Label19" runat="server" Text="Ratio" /></td>
                <td><asp:TextBox ID="txtUnitLargeRatio3" runat="server" />
                    <asp:RegularExpressionValidator ID="regularExpressionValidator4" runat="server" ControlToValidate="txtUnitLargeRatio3" ValidationExpression="^[0-9,]*\.?[0-9]*$" ErrorMessage="Ratio must be a number" /></td>
                <td><asp:Label ID="Label20" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLargeBarcode3" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label21" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLarge4" runat="server" /><input type="hidden" id="hdLarge4" runat="server" /></td>
                <td><asp:Label ID="Label22" runat="server" Text="Ratio" /></td>
                <td><asp:TextBox ID="txtUnitLargeRatio4" runat="server" />
                    <asp:RegularExpressionValidator ID="regularExpressionValidator5" runat="server" ControlToValidate="txtUnitLargeRatio4" ValidationExpression="^[0-9,]*\.?[0-9]*$" ErrorMessage="Ratio must be a number" /></td>
                <td><asp:Label ID="Label23" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLargeBarcode4" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label24" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLarge5" runat="server" /><input type="hidden" id="hdLarge5" runat="server" /></td>
                <td><asp:Label ID="Label25" runat="server" Text="Ratio" /></td>
                <td><asp:TextBox ID="txtUnitLargeRatio5" runat="server" />
                    <asp:RegularExpressionValidator ID="regularExpressionValidator6" runat="server" ControlToValidate="txtUnitLargeRatio5" ValidationExpression="^[0-9,]*\.?[0-9]*$" ErrorMessage="Ratio must be a number" /></td>
                <td><asp:Label ID="Label26" runat="server" /></td>
                <td><asp:TextBox ID="txtUnitLargeBarcode5" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label33" runat="server" /></td>
                <td colspan="5"><asp:Label ID="lbSetUnitTable" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label29" runat="server" /></td>
                <td colspan="5"><asp:RadioButtonList ID="radioMaterialVatType" runat="server" /></td>
            </tr>
            <tr>
                <td colspan="6">
                    <asp:Button ID="btnSave" runat="server" OnClick="btnSave_Click" />
                    <asp:Button ID="btnCancel" runat="server" OnClick="btnCancel_Click" CausesValidation="false" />
                    <asp:Label ID="lbError" runat="server" />
                </td>
            </tr>
        </table>
    </div>
    </form>
</body>
</html>
