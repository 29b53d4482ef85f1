public partial class listProductRetailData
{
    protected global::System.Web.UI.WebControls.Label lbProductTable;
    protected global::System.Web.UI.WebControls.Label lbError;
}
