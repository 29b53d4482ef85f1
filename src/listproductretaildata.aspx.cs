/*
 * Renders the retail product list page. On load it opens a connection, reads the optional shopId
 * query value (default "-1"), queries live products with their current main price, and writes the
 * result as an HTML table into a label. The connection is held in a page field so that Page_Unload
 * can close it after rendering. Any exception raised during load is shown in lbError together with
 * its stack trace.
 */
using System;
using System.Text;
using System.Data;
using System.Web;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

public partial class listProductRetailData : System.Web.UI.Page
{
    /// <summary>
    /// Page_Load replaces this with an opened connection; if EstablishConnection throws,
    /// Page_Unload closes this unopened instance instead.
    /// </summary>
    MySqlConnection conn = new MySqlConnection();
    CDBUtil db = new CDBUtil();

    public string columnHeaderColor = "#507093";

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            String shopId = "-1";
            conn = db.EstablishConnection();

            if (Request.QueryString["shopId"] != null)
            {
                shopId = Request.QueryString["shopId"];
            }
            lbProductTable.Text = genProductTable(getProductRetailList(), shopId).ToString();
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    protected void Page_Unload(object sender, EventArgs e)
    {
        conn.Close();
    }

    protected StringBuilder genProductTable(DataTable rs, String shopId)
    {
        StringBuilder strHtml = new StringBuilder();
        // Encoded once and reused in the Add link and in every edit link, so with no query value
        // the links carry shopId=-1.
        String shopParam = HttpUtility.UrlEncode(shopId);

        strHtml.Append("<a href='addProductRetailData.aspx?add=1&amp;shopId=" + shopParam + "'>Add Product</a>");
        // With no rows, only the Add Product link is emitted, with no empty table.
        if (rs.Rows.Count > 0)
        {
            strHtml.Append("<table class='text' cellspacing='0' border='1' style='border-collapse:collapse;'>");
            strHtml.Append("<tbody>");
            strHtml.Append("<tr style='color:White;background-color:" + columnHeaderColor + ";font-weight:bold;'>");
            strHtml.Append("<th>Product Code</th><th>Product Name</th><th>Product Barcode</th><th>Product Price</th>");
            strHtml.Append("</tr>");
            for (Int32 i = 0; i < rs.Rows.Count; i++)
            {
                String price = "";
                // A product with no matching price comes back from the LEFT JOIN with a null price
                // and gets an empty cell; otherwise 1030.5 is formatted as 1,030.5000 under comma
                // grouping.
                if (rs.Rows[i]["ProductPrice"] != DBNull.Value)
                {
                    price = Convert.ToDecimal(rs.Rows[i]["ProductPrice"]).ToString("#,##0.0000");
                }
                strHtml.Append("<tr>");
                strHtml.Append("<td><a href='addProductRetailData.aspx?edit=" + rs.Rows[i]["ProductID"].ToString() + "&amp;shopId=" + shopParam + "'>" +
                    HttpUtility.HtmlEncode(rs.Rows[i]["ProductCode"].ToString()) + "</a></td>");
                strHtml.Append("<td>" + HttpUtility.HtmlEncode(rs.Rows[i]["ProductName"].ToString()) + "</td>");
                strHtml.Append("<td>" + HttpUtility.HtmlEncode(rs.Rows[i]["ProductBarCode"].ToString()) + "</td>");
                strHtml.Append("<td align='right'>" + price + "</td>");
                strHtml.Append("</tr>");
            }
            strHtml.Append("</tbody>");
            strHtml.Append("</table>");
        }
        return strHtml;
    }

    protected DataTable getProductRetailList()
    {
        String sql = "SELECT p.ProductID,p.ProductCode,p.ProductBarCode,p.ProductName,pp.ProductPrice";
        sql += "\r\n FROM products AS p";
        // The join accepts only a main price for SaleMode 1 whose FromDate..ToDate range covers
        // the current time, and products without such a price still appear with a null price.
        sql += "\r\n LEFT JOIN productprice AS pp ON(p.ProductID = pp.ProductID AND pp.MainPrice = 1 AND pp.SaleMode = 1 AND pp.FromDate <= NOW() AND pp.ToDate >= NOW())";
        sql += "\r\n WHERE p.deleted = 0 AND p.IncreaseMaterialInStock = 1";
        sql += "\r\n ORDER BY p.ProductCode";

        return db.List(sql, conn);
    }
}
