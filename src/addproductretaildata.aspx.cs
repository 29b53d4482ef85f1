/*
 * Serves a page that creates or edits a retail product together with its linked material, up to
 * six units of measure and the unit settings for each document type. On the first request it fills
 * the group, department and radio lists. When the query string carries an edit id, it loads the
 * product through getProductRetailData and copies it into the form with setProductRetail.
 * btnSave_Click validates the code and barcode, builds one batch of SQL text that updates the
 * stored rows or inserts a new set with ids from getCurrentIDWithTable, and then runs a second
 * batch that rebuilds the unit settings. Unit settings travel as
 * MaterialID_UnitSmallID_UnitLargeID values in HTML written by genSetUnitTable and are read back
 * from Request.Form; every query shares the conn field opened in Page_Load and closed in
 * Page_Unload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
using System.Web.UI;
using System.Web.UI.WebControls;
using ClsService;

public partial class addProductRetailData : System.Web.UI.Page
{
    /// <summary>
    /// Replaced in Page_Load by the connection from EstablishConnection and closed in Page_Unload.
    /// Every list helper and every sqlExecute call on this page passes this same connection, so it
    /// must be open before any of them runs.
    /// </summary>
    MySqlConnection conn = new MySqlConnection();
    CDBUtil db = new CDBUtil();
    /// <summary>
    /// Its getProperty result is read in setProductRetail, where the first row's MaterialQtyFormat
    /// formats the large unit ratios shown in the form.
    /// </summary>
    PropertyService property = new PropertyService();

    /// <summary>
    /// Written into the style of the header row by genSetUnitTable.
    /// </summary>
    public string columnHeaderColor = "#507093";
    public string summaryColor = "#EBEBEB";

    /// <summary>
    /// Fills session defaults, opens the connection and, on the first request only, builds the
    /// lists and loads the product named by the edit parameter. On postbacks the control contents
    /// come back from view state, and the handlers do the remaining work.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Language 2 is the default and selects the non-English caption set in setTheme. Any other
        // value gives the English captions.
        if (Session["LangID"] == null)
        {
            Session["LangID"] = 2;
        }
        // StaffID 0 is what gets written into barcodedetail.InsertBy when a product is added
        // without a staff id in the session.
        if (Session["StaffID"] == null)
        {
            Session["StaffID"] = 0;
        }
        try
        {
            Int32 langId = Convert.ToInt32(Session["LangID"]);
            // Stays "0" unless the query string has an edit value; it is only used to load data
            // for the form.
            String editId = "0";
            // -1 means no shop filter, so getProductGroupByShopData returns every undeleted
            // product group.
            String shopId = "-1";
            DataTable dt = new DataTable();
            DataTable dtUnitSetting = new DataTable();
            setTheme(langId);
            // Must happen before any list helper runs, because they all query through conn.
            conn = db.EstablishConnection();

            if (Request.QueryString["shopId"] != null)
            {
                shopId = Request.QueryString["shopId"];
            }
            // Items are inserted only once. On a postback, list items are restored from view
            // state, and inserting them again would duplicate every option.
            if (!this.IsPostBack)
            {
                createDDListProductGroup(shopId);
                createDDListMaterialGroup();
                createRadioListProductType();
                createRadioListProductVATType();
                createRadioListMaterialVATType();
                createRadioListServiceCharge();

                // Defaults for a new product: Food, product VAT included, material VAT included
                // and no service charge. In edit mode setProductRetail overwrites them with the
                // stored values.
                radioProductType.SelectedValue = "0";
                radioVatType.SelectedValue = "1";
                radioMaterialVatType.SelectedValue = "2";
                radioServiceCharge.SelectedValue = "0";
                // Edit mode loads the product's unit rows and its saved unit settings. Without
                // edit, dt stays empty, so createSetUnitTable draws six disabled placeholder rows.
                if (Request.QueryString.Get("edit") != null)
                {
                    editId = Request.QueryString.Get("edit");
                    dt = getProductRetailData(editId);
                    // Supplies the ticks and default radios that genSetUnitTable marks as checked.
                    dtUnitSetting = getMaterialDocumentTypeUnitSetting(editId);
                    setProductRetail(dt);
                }
                createSetUnitTable(dt, dtUnitSetting);
            }
        }
        catch (Exception ex)
        {
            // Failures in the lookups above are shown as the message and stack trace in lbError
            // rather than as an error page. An example is an empty material group list.
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    /// <summary>
    /// Pairs with EstablishConnection in Page_Load. It runs after rendering, so event handlers and
    /// the table builder can still query.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        conn.Close();
    }

    /// <summary>
    /// Chooses captions by language id: 2 gives the non-English set and any other value gives
    /// English. Labels not named here keep the text from the markup.
    /// </summary>
    protected void setTheme(Int32 lang)
    {
        if (lang == 2)
        {
            Label1.Text = "รหัสสินค้า";
            Label2.Text = "ชื่อสินค้า";
            Label3.Text = "บาร์โค๊ดสินค้า";
            Label4.Text = "ราคาสินค้า";
            Label5.Text = "กลุ่มสินค้า";
            Label6.Text = "กลุ่มวัตถุดิบ";
            Label7.Text = "หมวดสินค้า";
            Label8.Text = "หมวดวัตถุดิบ";
            Label9.Text = "หน่วยเล็ก";
            Label11.Text = "Barcode";
            Label12.Text = "หน่วยใหญ่ 1";
            Label14.Text = "Barcode";
            Label15.Text = "หน่วยใหญ่ 2";
            Label17.Text = "Barcode";
            Label18.Text = "หน่วยใหญ่ 3";
            Label20.Text = "Barcode";
            Label21.Text = "หน่วยใหญ่ 4";
            Label23.Text = "Barcode";
            Label24.Text = "หน่วยใหญ่ 5";
            Label26.Text = "Barcode";
            Label27.Text = "ประเภทสินค้า";
            Label28.Text = "VAT ขาย(Product)";
            Label29.Text = "VAT ซื้อ(Material)";
            Label30.Text = "รหัสวัตถุดิบ";
            Label31.Text = "Service Charge";
            Label33.Text = "Set Inventory Unit(Def=Default)";
            btnSave.Text = "บันทึก";
            btnCancel.Text = "ยกเลิก";
        }
        else
        {
            Label1.Text = "Product Code";
            Label2.Text = "Product Name";
            Label3.Text = "Product Barcode";
            Label4.Text = "Product Price";
            Label5.Text = "Product Group";
            Label6.Text = "Materila Group";
            Label7.Text = "Product Dept";
            Label8.Text = "Material Dept";
            Label9.Text = "Unit Small";
            Label11.Text = "Barcode";
            Label12.Text = "Unit Large 1";
            Label14.Text = "Barcode";
            Label15.Text = "Unit Large 2";
            Label17.Text = "Barcode";
            Label18.Text = "Unit Large 3";
            Label20.Text = "Barcode";
            Label21.Text = "Unit Large 4";
            Label23.Text = "Barcode";
            Label24.Text = "Unit Large 5";
            Label26.Text = "Barcode";
            Label27.Text = "Product Type";
            Label28.Text = "VAT Type(Product)";
            Label29.Text = "VAT Type(Material)";
            Label30.Text = "Material Code";
            Label31.Text = "Service Charge";
            Label33.Text = "Set Inventory Unit(Def=Default)";
            btnSave.Text = "Save";
            btnCancel.Text = "Cancel";
        }
    }

    /// <summary>
    /// Binds the product groups for the shop, then fills the department list for the first group.
    /// That way the departments match the group the drop-down shows by default. With no groups, the
    /// department list is left as it was.
    /// </summary>
    protected void createDDListProductGroup(String shopId)
    {
        DataTable dtGroup = getProductGroupByShopData(shopId);
        ddListProductGroup.DataSource = dtGroup;
        ddListProductGroup.DataTextField = "ProductGroupName";
        ddListProductGroup.DataValueField = "ProductGroupID";
        ddListProductGroup.DataBind();

        if (dtGroup.Rows.Count > 0)
        {
            // Cascades from the first bound group because it is the one selected right after
            // DataBind.
            createDDListProductDept(dtGroup.Rows[0]["ProductGroupID"].ToString());
        }
    }

    /// <summary>
    /// Replaces the department items with those of the given group id. Because binding replaces the
    /// item list, callers that need a specific department set SelectedValue after this call, as
    /// setProductRetail does.
    /// </summary>
    protected void createDDListProductDept(String groupId)
    {        
        DataTable dtDept = getProductDeptByGroupData(groupId);
        ddListProductDept.DataSource = dtDept;
        ddListProductDept.DataTextField = "ProductDeptName";
        ddListProductDept.DataValueField = "ProductDeptID";
        ddListProductDept.DataBind();
    }

    /// <summary>
    /// Lists all undeleted material groups, where "-1" means no filter, and fills the departments
    /// of the first group.
    /// </summary>
    protected void createDDListMaterialGroup()
    {
        DataTable dtGroup = getMaterialGroupData("-1");
        ddListMaterialGroup.DataSource = dtGroup;
        ddListMaterialGroup.DataTextField = "MaterialGroupName";
        ddListMaterialGroup.DataValueField = "MaterialGroupID";
        ddListMaterialGroup.DataBind();

        // Unlike createDDListProductGroup, there is no row count check here. An empty material
        // group table throws at Rows[0], and the catch in Page_Load reports it.
        createDDListMaterialDept(dtGroup.Rows[0]["MaterialGroupID"].ToString());
    }

    /// <summary>
    /// Same binding pattern as createDDListProductDept, for material departments of one material
    /// group.
    /// </summary>
    protected void createDDListMaterialDept(String groupId)
    {
        DataTable dtDept = getMaterialDeptByGroupData(groupId);
        ddListMaterialDept.DataSource = dtDept;
        ddListMaterialDept.DataTextField = "MaterialDeptName";
        ddListMaterialDept.DataValueField = "MaterialDeptID";
        ddListMaterialDept.DataBind();
    }
    
    /// <summary>
    /// Food and Non-Food carry the values 0 and 1. btnSave_Click stores the selected value in
    /// products.GolfBall and barcodedetail.BarcodeProductType.
    /// </summary>
    protected void createRadioListProductType()
    {
        String[] values = new String[2] { "Food", "Non-Food" };
        String[] radioVals = new String[2] { "0", "1" };
        for (Int32 i = 0; i < values.Length; i++)
        {
            // Insert adds a text-only item at position i, and the next line sets its stored value.
            // The texts and values therefore pair up by array index.
            radioProductType.Items.Insert(i, values[i]);
            radioProductType.Items[i].Value = radioVals[i];
        }
    }

    /// <summary>
    /// Product VAT values are Include 1, Exclude 2 and No VAT 0, and they are written to
    /// products.VATType.
    /// </summary>
    protected void createRadioListProductVATType()
    {
        String[] values = new String[3] { "Include VAT", "Exclude VAT", "No VAT" };
        String[] radioVals = new String[3] { "1", "2", "0" };
        for (Int32 i = 0; i < values.Length; i++)
        {
            radioVatType.Items.Insert(i, values[i]);
            radioVatType.Items[i].Value = radioVals[i];
        }
    }

    /// <summary>
    /// Material VAT uses a different mapping from the product list: Include 2, Exclude 1 and No VAT
    /// 0, written to materials.MaterialTaxType. The same caption maps to different stored numbers
    /// in the two lists, so change both with that in mind.
    /// </summary>
    protected void createRadioListMaterialVATType()
    {
        String[] values = new String[3] { "Include VAT", "Exclude VAT", "No VAT" };
        String[] radioVals = new String[3] { "2", "1", "0" };
        for (Int32 i = 0; i < values.Length; i++)
        {
            radioMaterialVatType.Items.Insert(i, values[i]);
            radioMaterialVatType.Items[i].Value = radioVals[i];
        }
    }

    /// <summary>
    /// Yes is 1 and No is 0, stored in products.HasServiceCharge.
    /// </summary>
    protected void createRadioListServiceCharge()
    {
        String[] values = new String[2] { "Yes", "No" };
        String[] radioVals = new String[2] { "1", "0" };
        for (Int32 i = 0; i < values.Length; i++)
        {
            radioServiceCharge.Items.Insert(i, values[i]);
            radioServiceCharge.Items[i].Value = radioVals[i];
        }
    }

    /// <summary>
    /// Copies a loaded product into the form. The header fields come from the first row, and each
    /// row index fills one unit slot: index 0 is the small unit and indexes 1 to 5 are large units
    /// 1 to 5. Each large slot keeps the unitratio's UnitLargeID in hdLarge1..5, which
    /// btnSave_Click later uses to tell stored units (update) from new ones (insert).
    /// </summary>
    protected void setProductRetail(DataTable rs)
    {
        // Called outside the try, so a failure here escapes to the catch in Page_Load.
        DataTable dtProperty = property.getProperty(db, conn);
        try
        {
            // No rows means the product did not match getProductRetailData's filters, so the form
            // keeps its defaults.
            if (rs.Rows.Count > 0)
            {
                txtProductCode.Text = rs.Rows[0]["ProductCode"].ToString();
                txtProductName.Text = rs.Rows[0]["ProductName"].ToString();
                txtProductBarcode.Text = rs.Rows[0]["ProductBarCode"].ToString();
                // Shown with group separators and four decimals; for example, 1234.5 becomes
                // 1,234.5000. btnSave_Click parses it back with Convert.ToDecimal.
                txtProductPrice.Text = Convert.ToDecimal(rs.Rows[0]["ProductPrice"]).ToString("#,##0.0000");
                // The group is selected and its departments rebound before the department value is
                // set. Setting SelectedValue to an id that is not in the list throws.
                ddListProductGroup.SelectedValue = rs.Rows[0]["ProductGroupID"].ToString();
                createDDListProductDept(rs.Rows[0]["ProductGroupID"].ToString());
                ddListProductDept.SelectedValue = rs.Rows[0]["ProductDeptID"].ToString();
                // Material group and department follow the same order as the product pair above.
                ddListMaterialGroup.SelectedValue = rs.Rows[0]["MaterialGroupID"].ToString();
                createDDListMaterialDept(rs.Rows[0]["MaterialGroupID"].ToString());
                ddListMaterialDept.SelectedValue = rs.Rows[0]["MaterialDeptID"].ToString();
                // The row order returned by the query decides which slot each unit lands in.
                for (Int32 i = 0; i < rs.Rows.Count; i++)
                {
                    switch (i)
                    {
                        case 0:
                            // A non-empty UnitLargeName on the first row is shown as the
                            // small-unit name, and the box is locked with a notice. Otherwise the
                            // name comes from UnitSmallName and stays editable.
                            if (rs.Rows[i]["UnitLargeName"].ToString() != "")
                            {
                                txtUnitSmall.Text = rs.Rows[i]["UnitLargeName"].ToString();
                                txtUnitSmall.Enabled = false;
                                lbUnitSmall.Text = "(Cannot change unit small name because this material already has movement in document)";
                            }
                            else
                            {
                                txtUnitSmall.Text = rs.Rows[i]["UnitSmallName"].ToString();
                                txtUnitSmall.Enabled = true;
                                lbUnitSmall.Text = "";
                            }
                            // The small unit is always shown with ratio 1, relative to itself.
                            txtUnitSmallRatio.Text = "1";
                            txtUnitSmallBarcode.Text = rs.Rows[i]["MaterialUnitRatioCode"].ToString();
                            break;
                        // The first large unit takes its name, ratio and barcode from the second
                        // row, and hdLarge1 keeps its UnitLargeID for the save.
                        case 1:
                            txtUnitLarge1.Text = rs.Rows[i]["UnitLargeName"].ToString();
                            // The ratio is printed with the settings row's MaterialQtyFormat. With
                            // a format such as 0.00, a stored 12 is shown as 12.00.
                            txtUnitLargeRatio1.Text = Convert.ToDecimal(rs.Rows[i]["UnitSmallRatio"]).ToString(dtProperty.Rows[0]["MaterialQtyFormat"].ToString());
                            txtUnitLargeBarcode1.Text = rs.Rows[i]["MaterialUnitRatioCode"].ToString();
                            hdLarge1.Value = rs.Rows[i]["UnitLargeID"].ToString();
                            break;
                        // Slots 2 to 5 repeat the slot 1 pattern on rows 2 to 5, each with its own
                        // hidden id field.
                        case 2:
                            txtUnitLarge2.Text = rs.Rows[i]["UnitLargeName"].ToString();
                            txtUnitLargeRatio2.Text = Convert.ToDecimal(rs.Rows[i]["UnitSmallRatio"]).ToString(dtProperty.Rows[0]["MaterialQtyFormat"].ToString());
                            txtUnitLargeBarcode2.Text = rs.Rows[i]["MaterialUnitRatioCode"].ToString();
                            hdLarge2.Value = rs.Rows[i]["UnitLargeID"].ToString();
                            break;
                        case 3:
                            txtUnitLarge3.Text = rs.Rows[i]["UnitLargeName"].ToString();
                            txtUnitLargeRatio3.Text = Convert.ToDecimal(rs.Rows[i]["UnitSmallRatio"]).ToString(dtProperty.Rows[0]["MaterialQtyFormat"].ToString());
                            txtUnitLargeBarcode3.Text = rs.Rows[i]["MaterialUnitRatioCode"].ToString();
                            hdLarge3.Value = rs.Rows[i]["UnitLargeID"].ToString();
                            break;
                        case 4:
                            txtUnitLarge4.Text = rs.Rows[i]["UnitLargeName"].ToString();
                            txtUnitLargeRatio4.Text = Convert.ToDecimal(rs.Rows[i]["UnitSmallRatio"]).ToString(dtProperty.Rows[0]["MaterialQtyFormat"].ToString());
                            txtUnitLargeBarcode4.Text = rs.Rows[i]["MaterialUnitRatioCode"].ToString();
                            hdLarge4.Value = rs.Rows[i]["UnitLargeID"].ToString();
                            break;
                        case 5:
                            txtUnitLarge5.Text = rs.Rows[i]["UnitLargeName"].ToString();
                            txtUnitLargeRatio5.Text = Convert.ToDecimal(rs.Rows[i]["UnitSmallRatio"]).ToString(dtProperty.Rows[0]["MaterialQtyFormat"].ToString());
                            txtUnitLargeBarcode5.Text = rs.Rows[i]["MaterialUnitRatioCode"].ToString();
                            hdLarge5.Value = rs.Rows[i]["UnitLargeID"].ToString();
                            break;
                        // A seventh or later row rewrites the small-unit fields with that row's
                        // UnitSmallName and barcode.
                        default:
                            txtUnitSmall.Text = rs.Rows[i]["UnitSmallName"].ToString();
                            txtUnitSmallRatio.Text = "1";
                            txtUnitSmallBarcode.Text = rs.Rows[i]["MaterialUnitRatioCode"].ToString();
                            break;
                    }
                }
                // GolfBall holds the product type value chosen in radioProductType, 0 or 1.
                radioProductType.SelectedValue = rs.Rows[0]["GolfBall"].ToString();
                radioVatType.SelectedValue = rs.Rows[0]["VATType"].ToString();
                // The stored material tax type uses the material mapping, where 2 means included.
                radioMaterialVatType.SelectedValue = rs.Rows[0]["MaterialTaxType"].ToString();
                txtMaterialCode.Text = rs.Rows[0]["MaterialCode"].ToString();
                radioServiceCharge.SelectedValue = rs.Rows[0]["HasServiceCharge"].ToString();
            }
        }
        catch (Exception ex)
        {
            // A stored value that is missing from a radio or drop-down list throws on
            // SelectedValue and ends up here. Fields set before that point keep their new values.
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    /// <summary>
    /// Writes the table HTML into the label. The label keeps this text across postbacks until it is
    /// set again.
    /// </summary>
    protected void createSetUnitTable(DataTable rs, DataTable rsUnitSetting)
    {
        lbSetUnitTable.Text = genSetUnitTable(rs, rsUnitSetting).ToString();
    }
    
    /// <summary>
    /// Checks that the code and barcode are free, then builds SQL text for either the edit or the
    /// add path and runs it through db.sqlExecute. It finally registers an alert script. The edit
    /// path needs both edit and shopId in the query string, and the add path needs add and shopId.
    /// With neither, only an empty script is registered.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        string script = "";
        String sql = "";
        String sqlUnit = "";
        String editId = "";
        String shopId = "";

        String fProductCode = txtProductCode.Text;
        // Text that goes inside quoted SQL literals is passed through MySqlHelper.EscapeString.
        // The code and barcode are escaped where they are joined into the SQL.
        String fProductName = MySqlHelper.EscapeString(txtProductName.Text);
        String fProductBarcode = txtProductBarcode.Text;
        // Normalises the price to four decimals without grouping; under a culture with comma
        // grouping, 1,234.5 becomes 1234.5000. An empty box gives an empty string, which is later
        // saved as 0. Non-numeric text throws here, before any SQL is built.
        String fProductPrice = txtProductPrice.Text != "" ? Convert.ToDecimal(txtProductPrice.Text).ToString("###0.0000") : "";
        String fProductGroup = ddListProductGroup.SelectedValue;
        String fProductDept = ddListProductDept.SelectedValue;
        String fMaterialGroup = ddListMaterialGroup.SelectedValue;
        String fMaterialDept = ddListMaterialDept.SelectedValue;
        String fUnitSmall = MySqlHelper.EscapeString(txtUnitSmall.Text);
        String fUnitSmallRatio = txtUnitSmallRatio.Text;
        String fUnitSmallBarcode = MySqlHelper.EscapeString(txtUnitSmallBarcode.Text);
        String fUnitLarge1 = MySqlHelper.EscapeString(txtUnitLarge1.Text);
        String fUnitLargeRatio1 = txtUnitLargeRatio1.Text;
        String fUnitLargeBarcode1 = MySqlHelper.EscapeString(txtUnitLargeBarcode1.Text);
        String fUnitLarge2 = MySqlHelper.EscapeString(txtUnitLarge2.Text);
        String fUnitLargeRatio2 = txtUnitLargeRatio2.Text;
        String fUnitLargeBarcode2 = MySqlHelper.EscapeString(txtUnitLargeBarcode2.Text);
        String fUnitLarge3 = MySqlHelper.EscapeString(txtUnitLarge3.Text);
        String fUnitLargeRatio3 = txtUnitLargeRatio3.Text;
        String fUnitLargeBarcode3 = MySqlHelper.EscapeString(txtUnitLargeBarcode3.Text);
        String fUnitLarge4 = MySqlHelper.EscapeString(txtUnitLarge4.Text);
        String fUnitLargeRatio4 = txtUnitLargeRatio4.Text;
        String fUnitLargeBarcode4 = MySqlHelper.EscapeString(txtUnitLargeBarcode4.Text);
        String fUnitLarge5 = MySqlHelper.EscapeString(txtUnitLarge5.Text);
        String fUnitLargeRatio5 = txtUnitLargeRatio5.Text;
        String fUnitLargeBarcode5 = MySqlHelper.EscapeString(txtUnitLargeBarcode5.Text);
        String fProductType = radioProductType.SelectedValue;
        String fVatType = radioVatType.SelectedValue;
        String fMaterialVatType = radioMaterialVatType.SelectedValue;
        String fMaterialCode = MySqlHelper.EscapeString(txtMaterialCode.Text);
        String fServiceCharge = radioServiceCharge.SelectedValue;

        // Values posted from the unit-setting table. HdId lists every real unit row, chkX holds
        // the ticked boxes and defX the chosen radio for each document type column.
        String hidSettingUnitId = "";
        String fDefPO = "";
        String fChkPO = "";
        String fDefStockCount = "";
        String fChkStockCount = "";
        String fDefReceive = "";
        String fChkReceive = "";
        String fDefTransfer = "";
        String fChkTransfer = "";
        String fDefRequest = "";
        String fChkRequest = "";
        String fDefAdjust = "";
        String fChkAdjust = "";
        String fDefPrefinish = "";
        String fChkPrefinish = "";

        String[] arrHidSettingUnit = null;
        String[] arrSaveUnitPO = null;
        String[] arrSaveUnitStockCount = null;
        String[] arrSaveUnitReceive = null;
        String[] arrSaveUnitTransfer = null;
        String[] arrSaveUnitRequest = null;
        String[] arrSaveUnitAdjust = null;
        String[] arrSaveUnitPrefinish = null;

        String[] arrDataPO = null;
        String[] arrDataStockCount = null;
        String[] arrDataReceive = null;
        String[] arrDataTransfer = null;
        String[] arrDataRequest = null;
        String[] arrDataAdjust = null;
        String[] arrDataPrefinish = null;
        String[] curSaveUnit = null;

        // For each unit and document type this is 1 when that unit is the column's chosen default
        // radio, otherwise 0.
        String isDefault = "0";
        String isChecking = "";

        Int32 currUnitSmallId = 0;
        Int32 currUnitLargeId = 0;
        Int32 currUnitRatioId = 0;
        Int32 currMaterialId = 0;
        Int32 currProductId = 0;
        Int32 currProductPriceId = 0;
        Int32 currPGroupId = 0;

        Decimal curProductPrice = 0;
        Decimal curUnitLargeRatio1 = 0;
        Decimal curUnitLargeRatio2 = 0;
        Decimal curUnitLargeRatio3 = 0;
        Decimal curUnitLargeRatio4 = 0;
        Decimal curUnitLargeRatio5 = 0;

        Boolean existingProductCode = true;
        Boolean existingProductBarcode = true;
        Boolean existingInActiveProduct = false;

        DataTable dtProductCode = new DataTable();
        DataTable dtProductBarcode = new DataTable();

        DataTable dt = new DataTable();

        DataRow[] dr = null;
        DataRow[] drProductCode = null;
        DataRow[] drProductBarcode = null;

        sql = "";

        // Edit path. The edit id is reduced by cleanIdList to digits and separators before it is
        // joined into SQL and DataTable filters.
        if (Request.QueryString["edit"] != null && Request.QueryString["shopId"] != null)
        {
            editId = cleanIdList(Request.QueryString.Get("edit"));
            shopId = Request.QueryString["shopId"];

            // A code counts as taken only if an undeleted product has it and none of the returned
            // rows belongs to the edited product. Example: editing product 25, which keeps its
            // code A100, returns rows with ProductID 25, so existingProductCode becomes false.
            dtProductCode = getProductCode(fProductCode);

            // No undeleted product has this code, so it is free.
            if (dtProductCode.Rows.Count == 0)
            {
                existingProductCode = false;
            }
            else
            {
                // This is a DataTable.Select filter, not SQL. Single quotes in the code are
                // doubled so the literal stays valid; for example, AB'1 becomes 'AB''1'.
                isChecking = "ProductID = " + editId;
                isChecking += " AND ProductCode = '" + fProductCode.Replace("'", "''") + "'";
                drProductCode = dtProductCode.Select(isChecking);
                // GetUpperBound(0) is -1 for an empty array, so >= 0 means at least one row
                // matched.
                if (drProductCode.GetUpperBound(0) >= 0)
                {
                    existingProductCode = false;
                }
                else
                {
                    existingProductCode = true;
                }
            }

            // The barcode follows the same rule: it is taken only when its rows do not include the
            // edited product. An empty barcode is looked up like any other value.
            dtProductBarcode = getProductBarcode(fProductBarcode);

            if (dtProductBarcode.Rows.Count == 0)
            {
                existingProductBarcode = false;
            }
            else
            {
                isChecking = "ProductID = " + editId;
                isChecking += " AND ProductBarcode = '" + fProductBarcode.Replace("'", "''") + "'";
                drProductBarcode = dtProductBarcode.Select(isChecking);
                if (drProductBarcode.GetUpperBound(0) >= 0)
                {
                    existingProductBarcode = false;
                }
                else
                {
                    existingProductBarcode = true;
                }
            }

            // Both checks must pass before any edit SQL is built. Otherwise the else branch below
            // picks the alert.
            if (!existingProductCode && !existingProductBarcode)
            {
                // These are the current highest ids, not the next ones. Each new large unit
                // increments them before use; for example, a current UnitLargeID of 1005 gives
                // 1006 to the first inserted large unit.
                DataTable dtUnitLargeCurId = getCurrentIDWithTable("UnitLarge", "UnitLargeID");
                DataTable dtUnitRatioCurId = getCurrentIDWithTable("UnitRatio", "UnitID");

                currUnitLargeId = Convert.ToInt32(dtUnitLargeCurId.Rows[0]["CurrUnitLargeID"]);
                currUnitRatioId = Convert.ToInt32(dtUnitRatioCurId.Rows[0]["CurrUnitID"]);

                // Reloads the product as stored, and its rows supply the price, material and unit
                // ids that the updates target. If the product no longer matches the query's
                // filters, no SQL is built and no alert is shown.
                dt = getProductRetailData(editId);

                if (dt.Rows.Count > 0)
                {
                    // The statements are joined with semicolons into one batch that is sent in a
                    // single sqlExecute call further down.
                    sql += "\r\n UPDATE products SET ProductDeptID = " + fProductDept + ",ProductCode = '" + MySqlHelper.EscapeString(fProductCode) + "',";
                    // ProductName1 receives the same escaped name as ProductName.
                    sql += "\r\n ProductBarCode = '" + MySqlHelper.EscapeString(fProductBarcode) + "', ProductName = '" + fProductName + "',ProductName1 = '" + fProductName + "', UpdateDate = NOW(),";
                    sql += "\r\n GolfBall = " + fProductType + ", VATType = " + fVatType + ", HasServiceCharge = " + fServiceCharge;
                    sql += "\r\n WHERE ProductID = " + editId + ";";

                    // An empty price box is saved as 0.
                    if (fProductPrice != "")
                    {
                        curProductPrice = Convert.ToDecimal(fProductPrice);
                    }
                    else
                    {
                        curProductPrice = 0;
                    }

                    // Targets the price row chosen by getProductRetailData's join: main price,
                    // sale mode 1, with a date range that covers the current time.
                    sql += "\r\n UPDATE productprice SET ProductPrice = " + curProductPrice;
                    sql += "\r\n WHERE ProductPriceID = " + dt.Rows[0]["ProductPriceID"].ToString();
                    sql += "\r\n AND ProductID = " + editId + ";";

                    // The material takes the product's barcode and name. Its code comes from the
                    // separate material code box.
                    sql += "\r\n UPDATE materials SET MaterialDeptID = " + fMaterialDept + ",MaterialCode = '" + fMaterialCode + "',";
                    sql += "\r\n MaterialBarCode = '" + MySqlHelper.EscapeString(fProductBarcode) + "',MaterialName = '" + fProductName + "',MaterialTaxType = " + fMaterialVatType + ", UpdateDate = NOW()";
                    sql += "\r\n WHERE MaterialID = " + dt.Rows[0]["MaterialID"].ToString() + ";";

                    // Keeps the product type on the barcode link in step with products.GolfBall.
                    sql += "\r\n UPDATE barcodedetail SET BarcodeProductType = " + fProductType + " WHERE ProductID = " + editId + ";";

                    // Finds the rows that share the first row's chkUnitLarge and updates the small
                    // unit through the first match, then stops. The small unit exists both as a
                    // unitsmall row and as a unitlarge row with the same name, as the add path
                    // inserts them. So both names change together, and that ratio row's barcode
                    // changes with them.
                    for (Int32 dtRow = 0; dtRow < dt.Rows.Count; dtRow++)
                    {
                        isChecking = "chkUnitLarge = " + dt.Rows[0]["chkUnitLarge"].ToString();
                        dr = dt.Select(isChecking);
                        if (dr.GetUpperBound(0) >= 0)
                        {
                            sql += "\r\n UPDATE unitsmall SET UnitSmallName = '" + fUnitSmall + "'";
                            sql += "\r\n WHERE UnitSmallID = " + dr[0]["UnitSmallID"].ToString() + ";";
                            sql += "\r\n UPDATE unitlarge SET UnitLargeName = '" + fUnitSmall + "'";
                            sql += "\r\n WHERE UnitLargeID = " + dr[0]["UnitLargeID"].ToString() + ";";

                            sql += "\r\n UPDATE unitratio SET MaterialUnitRatioCode = '" + fUnitSmallBarcode + "'";
                            sql += "\r\n WHERE UnitID = " + dr[0]["UnitID"].ToString();
                            sql += "\r\n AND UnitLargeID = " + dr[0]["UnitLargeID"].ToString();
                            sql += "\r\n AND UnitSmallID = " + dr[0]["UnitSmallID"].ToString() + ";";
                            break;
                        }
                    }

                    #region Large
                    // Large slots 1 to 5 follow one rule. An empty name skips the slot and leaves
                    // any stored unit untouched, and an empty ratio is saved as 0. A filled
                    // hdLarge value means the unit is already stored and gets updated; an empty
                    // one inserts a new unitlarge and unitratio pair.
                    if (fUnitLarge1 != "")
                    {
                        if (fUnitLargeRatio1 == "")
                        {
                            curUnitLargeRatio1 = 0;
                        }
                        else
                        {
                            curUnitLargeRatio1 = Convert.ToDecimal(fUnitLargeRatio1);
                        }

                        // hdLarge1 holds the UnitLargeID captured when the form was loaded. It is
                        // matched against chkUnitLarge so the update can use that row's UnitID and
                        // small unit id. If no row matches, nothing is written for this slot.
                        if (hdLarge1.Value != "")
                        {
                            isChecking = "chkUnitLarge = " + hdLarge1.Value;
                            dr = dt.Select(isChecking);
                            if (dr.GetUpperBound(0) >= 0)
                            {
                                // Renames the large unit and, in the next statement, sets its
                                // barcode and ratio on the exact unitratio row selected by all
                                // three ids.
                                sql += "\r\n UPDATE unitlarge SET UnitLargeName = '" + fUnitLarge1 + "'";
                                sql += "\r\n WHERE UnitLargeID = " + dr[0]["UnitLargeID"].ToString() + ";";

                                sql += "\r\n UPDATE unitratio SET MaterialUnitRatioCode = '" + fUnitLargeBarcode1 + "'" +
                                    ",UnitSmallRatio = " + curUnitLargeRatio1;
                                sql += "\r\n WHERE UnitID = " + dr[0]["UnitID"].ToString();
                                sql += "\r\n AND UnitLargeID = " + dr[0]["UnitLargeID"].ToString();
                                sql += "\r\n AND UnitSmallID = " + dr[0]["UnitSmallID"].ToString() + ";";
                            }
                        }
                        else
                        {
                            // Both counters step once per inserted unit, so several new slots in
                            // one save get consecutive ids. For example, current maxima of 1005
                            // and 2010 give 1006 and 2011, then 1007 and 2012.
                            currUnitLargeId = currUnitLargeId + 1;
                            currUnitRatioId = currUnitRatioId + 1;

                            sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge1 + "');";
                            sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                            // The new ratio links to the first row's UnitSmallID, with
                            // UnitLargeRatio fixed at 1 and the entered ratio as UnitSmallRatio.
                            sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode1 + "'," + currUnitLargeId + "," +
                                dt.Rows[0]["UnitSmallID"].ToString() + ",1," + curUnitLargeRatio1 + ");";
                        }
                    }
                    // Slot 2 uses hdLarge2. If slot 1 also inserted a unit, the counters continue
                    // from slot 1's values.
                    if (fUnitLarge2 != "")
                    {
                        if (fUnitLargeRatio2 == "")
                        {
                            curUnitLargeRatio2 = 0;
                        }
                        else
                        {
                            curUnitLargeRatio2 = Convert.ToDecimal(fUnitLargeRatio2);
                        }

                        if (hdLarge2.Value != "")
                        {
                            isChecking = "chkUnitLarge = " + hdLarge2.Value;
                            dr = dt.Select(isChecking);
                            if (dr.GetUpperBound(0) >= 0)
                            {
                                sql += "\r\n UPDATE unitlarge SET UnitLargeName = '" + fUnitLarge2 + "'";
                                sql += "\r\n WHERE UnitLargeID = " + dr[0]["UnitLargeID"].ToString() + ";";

                                sql += "\r\n UPDATE unitratio SET MaterialUnitRatioCode = '" + fUnitLargeBarcode2 + "'" +
                                    ",UnitSmallRatio = " + curUnitLargeRatio2;
                                sql += "\r\n WHERE UnitID = " + dr[0]["UnitID"].ToString();
                                sql += "\r\n AND UnitLargeID = " + dr[0]["UnitLargeID"].ToString();
                                sql += "\r\n AND UnitSmallID = " + dr[0]["UnitSmallID"].ToString() + ";";
                            }
                        }
                        else
                        {
                            currUnitLargeId = currUnitLargeId + 1;
                            currUnitRatioId = currUnitRatioId + 1;

                            sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge2 + "');";
                            sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                            sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode2 + "'," + currUnitLargeId + "," + 
                                dt.Rows[0]["UnitSmallID"].ToString() + ",1," + curUnitLargeRatio2 + ");";
                        }
                    }
                    // Slot 3 follows the same update-or-insert choice, keyed on hdLarge3.
                    if (fUnitLarge3 != "")
                    {
                        if (fUnitLargeRatio3 == "")
                        {
                            curUnitLargeRatio3 = 0;
                        }
                        else
                        {
                            curUnitLargeRatio3 = Convert.ToDecimal(fUnitLargeRatio3);
                        }

                        if (hdLarge3.Value != "")
                        {
                            isChecking = "chkUnitLarge = " + hdLarge3.Value;
                            dr = dt.Select(isChecking);
                            if (dr.GetUpperBound(0) >= 0)
                            {
                                sql += "\r\n UPDATE unitlarge SET UnitLargeName = '" + fUnitLarge3 + "'";
                                sql += "\r\n WHERE UnitLargeID = " + dr[0]["UnitLargeID"].ToString() + ";";

                                sql += "\r\n UPDATE unitratio SET MaterialUnitRatioCode = '" + fUnitLargeBarcode3 + "'" +
                                    ",UnitSmallRatio = " + curUnitLargeRatio3;
                                sql += "\r\n WHERE UnitID = " + dr[0]["UnitID"].ToString();
                                sql += "\r\n AND UnitLargeID = " + dr[0]["UnitLargeID"].ToString();
                                sql += "\r\n AND UnitSmallID = " + dr[0]["UnitSmallID"].ToString() + ";";
                            }
                        }
                        else
                        {
                            currUnitLargeId = currUnitLargeId + 1;
                            currUnitRatioId = currUnitRatioId + 1;

                            sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge3 + "');";
                            sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                            sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode3 + "'," + currUnitLargeId + "," +
                                dt.Rows[0]["UnitSmallID"].ToString() + ",1," + curUnitLargeRatio3 + ");";
                        }
                    }
                    // Slot 4 follows the same update-or-insert choice, keyed on hdLarge4.
                    if (fUnitLarge4 != "")
                    {
                        if (fUnitLargeRatio4 == "")
                        {
                            curUnitLargeRatio4 = 0;
                        }
                        else
                        {
                            curUnitLargeRatio4 = Convert.ToDecimal(fUnitLargeRatio4);
                        }

                        if (hdLarge4.Value != "")
                        {
                            isChecking = "chkUnitLarge = " + hdLarge4.Value;
                            dr = dt.Select(isChecking);
                            if (dr.GetUpperBound(0) >= 0)
                            {
                                sql += "\r\n UPDATE unitlarge SET UnitLargeName = '" + fUnitLarge4 + "'";
                                sql += "\r\n WHERE UnitLargeID = " + dr[0]["UnitLargeID"].ToString() + ";";

                                sql += "\r\n UPDATE unitratio SET MaterialUnitRatioCode = '" + fUnitLargeBarcode4 + "'" +
                                    ",UnitSmallRatio = " + curUnitLargeRatio4;
                                sql += "\r\n WHERE UnitID = " + dr[0]["UnitID"].ToString();
                                sql += "\r\n AND UnitLargeID = " + dr[0]["UnitLargeID"].ToString();
                                sql += "\r\n AND UnitSmallID = " + dr[0]["UnitSmallID"].ToString() + ";";
                            }
                        }
                        else
                        {
                            currUnitLargeId = currUnitLargeId + 1;
                            currUnitRatioId = currUnitRatioId + 1;
                            sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge4 + "');";
                            sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                            sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode4 + "'," + currUnitLargeId + "," + 
                                dt.Rows[0]["UnitSmallID"].ToString() + ",1," + curUnitLargeRatio4 + ");";
                        }
                    }
                    // Slot 5, the last one, uses hdLarge5. The form has no sixth large unit.
                    if (fUnitLarge5 != "")
                    {
                        if (fUnitLargeRatio5 == "")
                        {
                            curUnitLargeRatio5 = 0;
                        }
                        else
                        {
                            curUnitLargeRatio5 = Convert.ToDecimal(fUnitLargeRatio5);
                        }

                        if (hdLarge5.Value != "")
                        {
                            isChecking = "chkUnitLarge = " + hdLarge5.Value;
                            dr = dt.Select(isChecking);
                            if (dr.GetUpperBound(0) >= 0)
                            {
                                sql += "\r\n UPDATE unitlarge SET UnitLargeName = '" + fUnitLarge5 + "'";
                                sql += "\r\n WHERE UnitLargeID = " + dr[0]["UnitLargeID"].ToString() + ";";

                                sql += "\r\n UPDATE unitratio SET MaterialUnitRatioCode = '" + fUnitLargeBarcode5 + "'" +
                                    ",UnitSmallRatio = " + curUnitLargeRatio5;
                                sql += "\r\n WHERE UnitID = " + dr[0]["UnitID"].ToString();
                                sql += "\r\n AND UnitLargeID = " + dr[0]["UnitLargeID"].ToString();
                                sql += "\r\n AND UnitSmallID = " + dr[0]["UnitSmallID"].ToString() + ";";
                            }
                        }
                        else
                        {
                            currUnitLargeId = currUnitLargeId + 1;
                            currUnitRatioId = currUnitRatioId + 1;
                            sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge5 + "');";
                            sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                            sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode5 + "'," + currUnitLargeId + "," + 
                                dt.Rows[0]["UnitSmallID"].ToString() + ",1," + curUnitLargeRatio5 + ");";
                        }
                    }
                    #endregion Large

                    // The unit settings are rebuilt from scratch in a second batch. First every
                    // setting of the product's material is deleted, then one row is inserted for
                    // each ticked unit and document type. A DELETE is emitted per loaded row, so
                    // the same MaterialID can repeat, and the repeats find nothing left to delete.
                    sqlUnit = "";
                    for (Int32 i = 0; i < dt.Rows.Count; i++)
                    {
                        sqlUnit += "\r\n DELETE FROM materialdocumenttypeunitsetting WHERE MaterialID = " + dt.Rows[i]["MaterialID"].ToString() + ";";
                    }

                    // Browsers post same-named inputs together, and Request.Form joins their
                    // values with commas; two unit rows, for example, give HdId = 10_3_7,10_3_8.
                    // The hidden inputs are named hdId, and Request.Form lookups ignore case.
                    if (Request.Form["HdId"] != null)
                    {
                        hidSettingUnitId = cleanIdList(Request.Form["HdId"]);
                    }
                    if (Request.Form["defPO"] != null)
                    {
                        fDefPO = Request.Form["defPO"];
                    }
                    if (Request.Form["chkPO"] != null)
                    {
                        fChkPO = Request.Form["chkPO"];
                    }
                    if (Request.Form["defStockCount"] != null)
                    {
                        fDefStockCount = Request.Form["defStockCount"];
                    }
                    if (Request.Form["chkStockCount"] != null)
                    {
                        fChkStockCount = Request.Form["chkStockCount"];
                    }
                    if (Request.Form["defReceive"] != null)
                    {
                        fDefReceive = Request.Form["defReceive"];
                    }
                    if (Request.Form["chkReceive"] != null)
                    {
                        fChkReceive = Request.Form["chkReceive"];
                    }
                    if (Request.Form["defTransfer"] != null)
                    {
                        fDefTransfer = Request.Form["defTransfer"];
                    }
                    if (Request.Form["chkTransfer"] != null)
                    {
                        fChkTransfer = Request.Form["chkTransfer"];
                    }
                    if (Request.Form["defRequest"] != null)
                    {
                        fDefRequest = Request.Form["defRequest"];
                    }
                    if (Request.Form["chkRequest"] != null)
                    {
                        fChkRequest = Request.Form["chkRequest"];
                    }
                    if (Request.Form["defAdjust"] != null)
                    {
                        fDefAdjust = Request.Form["defAdjust"];
                    }
                    if (Request.Form["chkAdjust"] != null)
                    {
                        fChkAdjust = Request.Form["chkAdjust"];
                    }
                    if (Request.Form["defPrefinish"] != null)
                    {
                        fDefPrefinish = Request.Form["defPrefinish"];
                    }
                    if (Request.Form["chkPrefinish"] != null)
                    {
                        fChkPrefinish = Request.Form["chkPrefinish"];
                    }

                    // A missing field splits into one empty string. That never equals a real
                    // MaterialID, so the document type gets no rows.
                    arrHidSettingUnit = hidSettingUnitId.Split(',');
                    arrSaveUnitPO = fChkPO.Split(',');
                    arrSaveUnitStockCount = fChkStockCount.Split(',');
                    arrSaveUnitReceive = fChkReceive.Split(',');
                    arrSaveUnitTransfer = fChkTransfer.Split(',');
                    arrSaveUnitRequest = fChkRequest.Split(',');
                    arrSaveUnitAdjust = fChkAdjust.Split(',');
                    arrSaveUnitPrefinish = fChkPrefinish.Split(',');

                    // For each unit triple, each document type's ticked list is scanned for a
                    // matching entry. The break means at most one row is inserted per unit and
                    // type.
                    for (Int32 pr = 0; pr < arrHidSettingUnit.Length; pr++)
                    {
                        // curSaveUnit holds MaterialID, UnitSmallID and UnitLargeID in that order,
                        // which matches the value format written by genSetUnitTable.
                        curSaveUnit = arrHidSettingUnit[pr].Split('_');

                        isDefault = "0";
                        // isDefault ends up 1 exactly when this unit equals the PO default radio,
                        // because the same comparison repeats on every pass. Example: HdId
                        // 10_3_7,10_3_8 with chkPO 10_3_8 and defPO 10_3_8 inserts
                        // VALUES(1,1,10,3,8,1,0) for the second unit and nothing for the first. A
                        // default on an unticked unit writes nothing.
                        for (Int32 pc = 0; pc < arrSaveUnitPO.Length; pc++)
                        {
                            if (fDefPO != "")
                            {
                                arrDataPO = fDefPO.Split('_');
                                if (curSaveUnit[0] == arrDataPO[0] &&
                                    curSaveUnit[1] == arrDataPO[1] &&
                                    curSaveUnit[2] == arrDataPO[2])
                                {
                                    isDefault = "1";
                                }
                                else
                                {
                                    isDefault = "0";
                                }
                            }

                            arrDataPO = arrSaveUnitPO[pc].Split('_');

                            if (curSaveUnit[0] == arrDataPO[0] &&
                                curSaveUnit[1] == arrDataPO[1] &&
                                curSaveUnit[2] == arrDataPO[2])
                            {
                                // PO settings are stored with DocumentTypeID 1. Every insert on
                                // this page uses SettingGroupID 1 and IsLockPrice 0.
                                sqlUnit += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                                sqlUnit += "\r\n VALUES(1,1," + arrDataPO[0] + "," + arrDataPO[1] + "," + arrDataPO[2] + "," + isDefault + ",0);";
                                break;
                            }
                        }

                        isDefault = "0";
                        // The Stock Count column is stored as DocumentTypeID 7, with the same tick
                        // and default rules as PO.
                        for (Int32 pc = 0; pc < arrSaveUnitStockCount.Length; pc++)
                        {
                            if (fDefStockCount != "")
                            {
                                arrDataStockCount = fDefStockCount.Split('_');
                                if (curSaveUnit[0] == arrDataStockCount[0] &&
                                    curSaveUnit[1] == arrDataStockCount[1] &&
                                    curSaveUnit[2] == arrDataStockCount[2])
                                {
                                    isDefault = "1";
                                }
                                else
                                {
                                    isDefault = "0";
                                }
                            }

                            arrDataStockCount = arrSaveUnitStockCount[pc].Split('_');

                            if (curSaveUnit[0] == arrDataStockCount[0] &&
                                curSaveUnit[1] == arrDataStockCount[1] &&
                                curSaveUnit[2] == arrDataStockCount[2])
                            {
                                sqlUnit += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                                sqlUnit += "\r\n VALUES(1,7," + arrDataStockCount[0] + "," + arrDataStockCount[1] + "," + arrDataStockCount[2] + "," + isDefault + ",0);";
                                break;
                            }
                        }

                        isDefault = "0";
                        // The Receive column is stored as DocumentTypeID 39. The id must match the
                        // one genSetUnitTable filters on, or saved ticks will not show again.
                        for (Int32 pc = 0; pc < arrSaveUnitReceive.Length; pc++)
                        {
                            if (fDefReceive != "")
                            {
                                arrDataReceive = fDefReceive.Split('_');
                                if (curSaveUnit[0] == arrDataReceive[0] &&
                                    curSaveUnit[1] == arrDataReceive[1] &&
                                    curSaveUnit[2] == arrDataReceive[2])
                                {
                                    isDefault = "1";
                                }
                                else
                                {
                                    isDefault = "0";
                                }
                            }

                            arrDataReceive = arrSaveUnitReceive[pc].Split('_');

                            if (curSaveUnit[0] == arrDataReceive[0] &&
                                curSaveUnit[1] == arrDataReceive[1] &&
                                curSaveUnit[2] == arrDataReceive[2])
                            {
                                sqlUnit += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                                sqlUnit += "\r\n VALUES(1,39," + arrDataReceive[0] + "," + arrDataReceive[1] + "," + arrDataReceive[2] + "," + isDefault + ",0);";
                                break;
                            }
                        }

                        isDefault = "0";
                        // The Transfer column is stored as DocumentTypeID 3.
                        for (Int32 pc = 0; pc < arrSaveUnitTransfer.Length; pc++)
                        {
                            if (fDefTransfer != "")
                            {
                                arrDataTransfer = fDefTransfer.Split('_');
                                if (curSaveUnit[0] == arrDataTransfer[0] &&
                                    curSaveUnit[1] == arrDataTransfer[1] &&
                                    curSaveUnit[2] == arrDataTransfer[2])
                                {
                                    isDefault = "1";
                                }
                                else
                                {
                                    isDefault = "0";
                                }
                            }

                            arrDataTransfer = arrSaveUnitTransfer[pc].Split('_');

                            if (curSaveUnit[0] == arrDataTransfer[0] &&
                                curSaveUnit[1] == arrDataTransfer[1] &&
                                curSaveUnit[2] == arrDataTransfer[2])
                            {
                                sqlUnit += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                                sqlUnit += "\r\n VALUES(1,3," + arrDataTransfer[0] + "," + arrDataTransfer[1] + "," + arrDataTransfer[2] + "," + isDefault + ",0);";
                                break;
                            }
                        }

                        isDefault = "0";
                        // The Request column is stored as DocumentTypeID 17.
                        for (Int32 pc = 0; pc < arrSaveUnitRequest.Length; pc++)
                        {
                            if (fDefRequest != "")
                            {
                                arrDataRequest = fDefRequest.Split('_');
                                if (curSaveUnit[0] == arrDataRequest[0] &&
                                    curSaveUnit[1] == arrDataRequest[1] &&
                                    curSaveUnit[2] == arrDataRequest[2])
                                {
                                    isDefault = "1";
                                }
                                else
                                {
                                    isDefault = "0";
                                }
                            }

                            arrDataRequest = arrSaveUnitRequest[pc].Split('_');

                            if (curSaveUnit[0] == arrDataRequest[0] &&
                                curSaveUnit[1] == arrDataRequest[1] &&
                                curSaveUnit[2] == arrDataRequest[2])
                            {
                                sqlUnit += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                                sqlUnit += "\r\n VALUES(1,17," + arrDataRequest[0] + "," + arrDataRequest[1] + "," + arrDataRequest[2] + "," + isDefault + ",0);";
                                break;
                            }
                        }

                        isDefault = "0";
                        // The Adjust column is stored as DocumentTypeID 0.
                        for (Int32 pc = 0; pc < arrSaveUnitAdjust.Length; pc++)
                        {
                            if (fDefAdjust != "")
                            {
                                arrDataAdjust = fDefAdjust.Split('_');
                                if (curSaveUnit[0] == arrDataAdjust[0] &&
                                    curSaveUnit[1] == arrDataAdjust[1] &&
                                    curSaveUnit[2] == arrDataAdjust[2])
                                {
                                    isDefault = "1";
                                }
                                else
                                {
                                    isDefault = "0";
                                }
                            }

                            arrDataAdjust = arrSaveUnitAdjust[pc].Split('_');

                            if (curSaveUnit[0] == arrDataAdjust[0] &&
                                curSaveUnit[1] == arrDataAdjust[1] &&
                                curSaveUnit[2] == arrDataAdjust[2])
                            {
                                sqlUnit += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                                sqlUnit += "\r\n VALUES(1,0," + arrDataAdjust[0] + "," + arrDataAdjust[1] + "," + arrDataAdjust[2] + "," + isDefault + ",0);";
                                break;
                            }
                        }

                        isDefault = "0";
                        // The Prefinish column is stored as DocumentTypeID 26.
                        for (Int32 pc = 0; pc < arrSaveUnitPrefinish.Length; pc++)
                        {
                            if (fDefPrefinish != "")
                            {
                                arrDataPrefinish = fDefPrefinish.Split('_');
                                if (curSaveUnit[0] == arrDataPrefinish[0] &&
                                    curSaveUnit[1] == arrDataPrefinish[1] &&
                                    curSaveUnit[2] == arrDataPrefinish[2])
                                {
                                    isDefault = "1";
                                }
                                else
                                {
                                    isDefault = "0";
                                }
                            }

                            arrDataPrefinish = arrSaveUnitPrefinish[pc].Split('_');

                            if (curSaveUnit[0] == arrDataPrefinish[0] &&
                                curSaveUnit[1] == arrDataPrefinish[1] &&
                                curSaveUnit[2] == arrDataPrefinish[2])
                            {
                                sqlUnit += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                                sqlUnit += "\r\n VALUES(1,26," + arrDataPrefinish[0] + "," + arrDataPrefinish[1] + "," + arrDataPrefinish[2] + "," + isDefault + ",0);";
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Nothing is saved on a conflict, and a code clash is reported before a barcode
                // clash.
                sql = "";

                if (existingProductCode)
                {
                    script = "alert('Existing Product Code!!!.Please Insert New Product Code.');";
                }
                else if (existingProductBarcode)
                {
                    script = "alert('Existing Product Barcode!!!.Please Insert New Product Barcode.');";
                }
            }
            // The unit batch runs only after the main batch. The edit path has no catch, so an
            // exception from either call leaves this handler.
            if (sql != "")
            {
                db.sqlExecute(sql, conn);
                if (sqlUnit != "")
                {
                    db.sqlExecute(sqlUnit, conn);
                }
                // After an edit, the browser goes back to the product list.
                script = "alert('Success.');location.replace('listProductRetailData.aspx');";
            }
        }
        else if (Request.QueryString.Get("add") != null && Request.QueryString["shopId"] != null)
        {
            // Add path. shopId is kept only to build the redirect to the edit page.
            shopId = Request.QueryString["shopId"];

            dtProductCode = getProductCode(fProductCode);
            dtProductBarcode = getProductBarcode(fProductBarcode);

            // Among undeleted products with this code, a first row whose Deleted1 is 1 makes the
            // code reusable: that product is marked deleted below and the barcode check is
            // skipped. Any other hit blocks the save.
            if (dtProductCode.Rows.Count > 0)
            {
                if (dtProductCode.Rows[0]["Deleted1"].ToString() == "1")
                {
                    existingProductCode = false;
                    existingInActiveProduct = true;
                }
                else
                {
                    existingProductCode = true;
                    existingInActiveProduct = false;
                }
            }
            else
            {
                existingProductCode = false;
                existingInActiveProduct = false;
            }
            // Any undeleted product with this barcode blocks the add, unless the code matched a
            // product flagged through Deleted1.
            if (dtProductBarcode.Rows.Count > 0)
            {
                if (existingInActiveProduct)
                {
                    existingProductBarcode = false;
                }
                else
                {
                    existingProductBarcode = true;
                }
            }
            else
            {
                existingProductBarcode = false;
            }
            if (!existingProductCode && !existingProductBarcode)
            {
                // Fetches the current maximum for each table that gets new rows. All of them must
                // return a row, because the reads below index Rows[0].
                DataTable dtUnitSmallId = getCurrentIDWithTable("UnitSmall", "UnitSmallID");
                DataTable dtUnitLargeId = getCurrentIDWithTable("UnitLarge", "UnitLargeID");
                DataTable dtUnitRatioId = getCurrentIDWithTable("UnitRatio", "UnitID");
                DataTable dtMaterialId = getCurrentIDWithTable("Materials", "MaterialID");
                DataTable dtProductId = getCurrentIDWithTable("Products", "ProductID");
                DataTable dtProductPriceId = getCurrentIDWithTable("ProductPrice", "ProductPriceID");
                DataTable dtPGroupId = getCurrentIDWithTable("PComponentGroup", "PGroupID");

                // Unit small, unit ratio, material, product, price and component group get their
                // next id here. UnitLarge starts at the current maximum and is incremented before
                // each insert. For example, maxima of 40 and 1005 give UnitSmallID 41 and 1006 for
                // the small unit's own unitlarge row.
                currUnitSmallId = Convert.ToInt32(dtUnitSmallId.Rows[0]["CurrUnitSmallID"]) + 1;
                currUnitLargeId = Convert.ToInt32(dtUnitLargeId.Rows[0]["CurrUnitLargeID"]);
                currUnitRatioId = Convert.ToInt32(dtUnitRatioId.Rows[0]["CurrUnitID"]) + 1;
                currMaterialId = Convert.ToInt32(dtMaterialId.Rows[0]["CurrMaterialID"]) + 1;
                currProductId = Convert.ToInt32(dtProductId.Rows[0]["CurrProductID"]) + 1;
                currProductPriceId = Convert.ToInt32(dtProductPriceId.Rows[0]["CurrProductPriceID"]) + 1;
                currPGroupId = Convert.ToInt32(dtPGroupId.Rows[0]["CurrPGroupID"]) + 1;

                // The flagged product with the same code is marked deleted, so the new product
                // takes its place.
                if(existingInActiveProduct)
                {
                    sql += "\r\n UPDATE products SET Deleted = 1,UpdateDate = NOW() WHERE ProductID = " + dtProductCode.Rows[0]["ProductID"].ToString() + ";";
                }

                // The small unit is stored three times: a unitsmall row, a unitlarge row with the
                // same name, and a 1:1 unitratio row joining them. With an empty name none of
                // these are inserted, and the material below still gets currUnitSmallId.
                if (fUnitSmall != "")
                {
                    currUnitLargeId = currUnitLargeId + 1;

                    sql += "\r\n INSERT INTO unitsmall(UnitSmallID,UnitSmallName) VALUES(" + currUnitSmallId + ",'" + fUnitSmall + "');";
                    sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitSmall + "');";

                    sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                    sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitSmallBarcode + "'," + currUnitLargeId + "," + currUnitSmallId + ",1,1);";
                }
                // Each large unit links to the new small unit with UnitLargeRatio 1 and the
                // entered ratio as UnitSmallRatio. An entered ratio of 12 gives the values
                // ...,1,12, and an empty box gives 0.
                if (fUnitLarge1 != "")
                {
                    currUnitLargeId = currUnitLargeId + 1;
                    // The ratio id is incremented here because the small unit already used the
                    // first value, currUnitRatioId.
                    currUnitRatioId = currUnitRatioId + 1;

                    if (fUnitLargeRatio1 == "")
                    {
                        curUnitLargeRatio1 = 0;
                    }
                    else
                    {
                        curUnitLargeRatio1 = Convert.ToDecimal(fUnitLargeRatio1);
                    }
                    sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge1 + "');";
                    sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                    sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode1 + "'," + currUnitLargeId + "," + currUnitSmallId + ",1," + curUnitLargeRatio1 + ");";
                }
                // Large units 2 to 5 repeat the same pattern, and their ids continue from the
                // previous slot.
                if (fUnitLarge2 != "")
                {
                    currUnitLargeId = currUnitLargeId + 1;
                    currUnitRatioId = currUnitRatioId + 1;

                    if (fUnitLargeRatio2 == "")
                    {
                        curUnitLargeRatio2 = 0;
                    }
                    else
                    {
                        curUnitLargeRatio2 = Convert.ToDecimal(fUnitLargeRatio2);
                    }

                    sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge2 + "');";
                    sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                    sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode2 + "'," + currUnitLargeId + "," + currUnitSmallId + ",1," + curUnitLargeRatio2 + ");";
                }
                if (fUnitLarge3 != "")
                {
                    currUnitLargeId = currUnitLargeId + 1;
                    currUnitRatioId = currUnitRatioId + 1;

                    if (fUnitLargeRatio3 == "")
                    {
                        curUnitLargeRatio3 = 0;
                    }
                    else
                    {
                        curUnitLargeRatio3 = Convert.ToDecimal(fUnitLargeRatio3);
                    }

                    sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge3 + "');";
                    sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                    sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode3 + "'," + currUnitLargeId + "," + currUnitSmallId + ",1," + curUnitLargeRatio3 + ");";
                }
                if (fUnitLarge4 != "")
                {
                    currUnitLargeId = currUnitLargeId + 1;
                    currUnitRatioId = currUnitRatioId + 1;

                    if (fUnitLargeRatio4 == "")
                    {
                        curUnitLargeRatio4 = 0;
                    }
                    else
                    {
                        curUnitLargeRatio4 = Convert.ToDecimal(fUnitLargeRatio4);
                    }

                    sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge4 + "');";
                    sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                    sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode4 + "'," + currUnitLargeId + "," + currUnitSmallId + ",1," + curUnitLargeRatio4 + ");";
                }
                if (fUnitLarge5 != "")
                {
                    currUnitLargeId = currUnitLargeId + 1;
                    currUnitRatioId = currUnitRatioId + 1;

                    if (fUnitLargeRatio5 == "")
                    {
                        curUnitLargeRatio5 = 0;
                    }
                    else
                    {
                        curUnitLargeRatio5 = Convert.ToDecimal(fUnitLargeRatio5);
                    }

                    sql += "\r\n INSERT INTO unitlarge(UnitLargeID,UnitLargeName) VALUES(" + currUnitLargeId + ",'" + fUnitLarge5 + "');";
                    sql += "\r\n INSERT INTO unitratio(UnitID,MaterialUnitRatioCode,UnitLargeID,UnitSmallID,UnitLargeRatio,UnitSmallRatio)";
                    sql += "\r\n VALUES(" + currUnitRatioId + ",'" + fUnitLargeBarcode5 + "'," + currUnitLargeId + "," + currUnitSmallId + ",1," + curUnitLargeRatio5 + ");";
                }
                // Product, material, price, component and barcode rows are built only when a
                // product code is given. With an empty code, only the unit rows and any
                // deactivation are saved.
                if (fProductCode != "")
                {
                    // The material reuses the product code and barcode as its MaterialCode and
                    // MaterialBarcode. The material code box is read only by the edit path.
                    sql += "\r\n INSERT INTO materials(MaterialID,MaterialDeptID,MaterialCode,MaterialBarcode,MaterialName,MaterialTypeID,MaterialCost,StoreCode,Deleted,InsertDate,UpdateDate,MaterialTaxType,UnitSmallID)";
                    sql += "\r\n VALUES(" + currMaterialId + "," + fMaterialDept + ",'" + MySqlHelper.EscapeString(fProductCode) + "','" + MySqlHelper.EscapeString(fProductBarcode) + "','" + fProductName + "',1,0,1,0,NOW(),NOW()," + fMaterialVatType + "," + currUnitSmallId + ");";

                    // New products get fixed flags. IncreaseMaterialInStock is 1, which
                    // getProductRetailData requires to load the product again, and SaleMode1,
                    // DiscountAllow, ProductActivate, TakeAway, ZeroPriceAllow and SaleMode2 are
                    // also 1.
                    sql += "\r\n INSERT INTO products(ProductID,ProductDeptID,ProductCode,ProductBarcode,ProductName,ProductName1,Deleted,InsertDate,UpdateDate,GolfBall,VATType,IncreaseMaterialInStock,SaleMode1,HasServiceCharge,DiscountAllow,ProductActivate,TakeAway,ZeroPriceAllow,SaleMode2)";
                    sql += "\r\n VALUES(" + currProductId + "," + fProductDept + ",'" + MySqlHelper.EscapeString(fProductCode) + "','" + MySqlHelper.EscapeString(fProductBarcode) + "','" + fProductName + "','" + fProductName + "',0,NOW(),NOW(),"
                        + fProductType + "," + fVatType + ",1,1," + fServiceCharge + ",1,1,1,1,1);";

                    if (fProductPrice != "")
                    {
                        curProductPrice = Convert.ToDecimal(fProductPrice);
                    }
                    else
                    {
                        curProductPrice = 0;
                    }

                    // A main price for sale mode 1 is inserted without FromDate or ToDate.
                    // getProductRetailData joins only price rows whose dates cover the current
                    // time, so the database defaults for those columns decide whether the price
                    // appears on reload.
                    sql += "\r\n INSERT INTO productprice(ProductPriceID,ProductID,ProductPrice,MainPrice,SaleMode)";
                    sql += "\r\n VALUES(" + currProductPriceId + "," + currProductId + "," + curProductPrice + ",1,1);";

                    // Adds a component group with a fixed start and no end. Its single component
                    // is one small unit of the new material.
                    sql += "\r\n INSERT INTO pcomponentgroup(PGroupID,ProductID,SaleMode,StartDate,EndDate)";
                    sql += "\r\n VALUES(" + currPGroupId + "," + currProductId + ",1,'2000-01-01',NULL);";

                    sql += "\r\n INSERT INTO productcomponent(PGroupID,ProductID,SaleMode,MaterialID,MaterialAmount,UnitSmallID)";
                    sql += "\r\n VALUES(" + currPGroupId + "," + currProductId + ",1," + currMaterialId + ",1," + currUnitSmallId + ");";

                    // Links the product to its material; getProductCode, getProductBarcode and
                    // getProductRetailData all reach the material through this row. InsertBy is
                    // the session StaffID, which is 0 when none was set.
                    sql += "\r\n INSERT INTO barcodedetail(ProductID,MaterialID,BarcodeProductType,InsertBy,InsertDate)";
                    sql += "\r\n VALUES(" + currProductId + "," + currMaterialId + "," + fProductType + "," + Session["StaffID"].ToString() + ",NOW());";
                }
            }
            else
            {
                sql = "";
                // The alert follows the raw lookups: any row for the code is reported first,
                // otherwise any row for the barcode.
                if (dtProductCode.Rows.Count > 0)
                {
                    script = "alert('Existing Product Code!!!.Please Insert New Product Code.');";
                }
                else if (dtProductBarcode.Rows.Count > 0)
                {
                    script = "alert('Existing Product Barcode!!!.Please Insert New Product Barcode.');";
                }
            }
            // The add writes are wrapped in a try. A failure shows the message, stack trace and
            // SQL text in lbError, and no alert is shown.
            if (sql != "")
            {
                try
                {
                    db.sqlExecute(sql, conn);
                    if (sqlUnit != "")
                    {
                        db.sqlExecute(sqlUnit, conn);

                        lbError.Text = sqlUnit;
                    }
                    // On success the page reloads in edit mode for the new product id, with shopId
                    // URL-encoded.
                    script = "alert('Success.');location.replace('addProductRetailData.aspx?edit=" + currProductId + "&shopId=" + HttpUtility.UrlEncode(shopId) + "');";
                }
                catch (Exception ex)
                {
                    lbError.Text = ex.Message + " : " + ex.StackTrace + ":" + sql;
                }
            }
        }

        // The script is registered even when it is empty, which happens when neither path applies
        // or the edit found no product.
        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", script, true);
    }   

    /// <summary>
    /// Leaves the page without saving anything.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        Response.Redirect("listProductRetailData.aspx");
    }

    /// <summary>
    /// A group change is a postback. When the unit table is on the page, its current ticks are
    /// saved first, because lbSetUnitTable would otherwise render its stored HTML with the old
    /// ticks. After that, the departments are rebound for the new group.
    /// </summary>
    protected void ddListProductGroup_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (Request.Form["HdId"] != null)
        {
            saveSetInventory();
        }
        createDDListProductDept(ddListProductGroup.SelectedValue);
    }

    /// <summary>
    /// The material group change saves the ticks in the same way, then rebinds the material
    /// departments.
    /// </summary>
    protected void ddListMaterialGroup_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (Request.Form["HdId"] != null)
        {
            saveSetInventory();
        }
        createDDListMaterialDept(ddListMaterialGroup.SelectedValue);
    }
    
    /// <summary>
    /// Works in edit mode only. It replaces the product's unit settings with the ticks and default
    /// radios currently posted, using the same rules and DocumentTypeID mapping as the unit part of
    /// btnSave_Click, then reloads and redraws the table. Keep the two copies in step when changing
    /// either one. Errors are reported in lbError.
    /// </summary>
    protected void saveSetInventory()
    {
        try
        {
            if (Request.QueryString["edit"] != null && Request.QueryString["shopId"] != null)
            {
                String editId = Request.QueryString.Get("edit");

                // From dt, only the MaterialID values are used, for the DELETE statements.
                // dtUnitSetting is fetched again after the save.
                DataTable dt = getProductRetailData(editId);
                DataTable dtUnitSetting = getMaterialDocumentTypeUnitSetting(editId);

                String sql = "";                
                String hidSettingUnitId = "";
                String fDefPO = "";
                String fChkPO = "";
                String fDefStockCount = "";
                String fChkStockCount = "";
                String fDefReceive = "";
                String fChkReceive = "";
                String fDefTransfer = "";
                String fChkTransfer = "";
                String fDefRequest = "";
                String fChkRequest = "";
                String fDefAdjust = "";
                String fChkAdjust = "";
                String fDefPrefinish = "";
                String fChkPrefinish = "";

                String[] arrHidSettingUnit = null;
                String[] arrSaveUnitPO = null;
                String[] arrSaveUnitStockCount = null;
                String[] arrSaveUnitReceive = null;
                String[] arrSaveUnitTransfer = null;
                String[] arrSaveUnitRequest = null;
                String[] arrSaveUnitAdjust = null;
                String[] arrSaveUnitPrefinish = null;

                String[] curSaveUnit = null;
                String[] arrDataPO = null;
                String[] arrDataStockCount = null;
                String[] arrDataReceive = null;
                String[] arrDataTransfer = null;
                String[] arrDataRequest = null;
                String[] arrDataAdjust = null;
                String[] arrDataPrefinish = null;

                String isDefault = "0";

                // The deletes come first in the same batch as the inserts, so the stored settings
                // end up holding only what was posted.
                for (Int32 i = 0; i < dt.Rows.Count; i++)
                {
                    sql += "\r\n DELETE FROM materialdocumenttypeunitsetting WHERE MaterialID = " + dt.Rows[i]["MaterialID"].ToString() + ";";
                }

                if (Request.Form["HdId"] != null)
                {
                    // Only HdId goes through cleanIdList. An INSERT is emitted only when a ticked
                    // entry's first three parts equal an HdId triple.
                    hidSettingUnitId = cleanIdList(Request.Form["HdId"]);
                }
                if (Request.Form["defPO"] != null)
                {
                    fDefPO = Request.Form["defPO"];
                }
                if (Request.Form["chkPO"] != null)
                {
                    fChkPO = Request.Form["chkPO"];
                }
                if (Request.Form["defStockCount"] != null)
                {
                    fDefStockCount = Request.Form["defStockCount"];
                }
                if (Request.Form["chkStockCount"] != null)
                {
                    fChkStockCount = Request.Form["chkStockCount"];
                }
                if (Request.Form["defReceive"] != null)
                {
                    fDefReceive = Request.Form["defReceive"];
                }
                if (Request.Form["chkReceive"] != null)
                {
                    fChkReceive = Request.Form["chkReceive"];
                }
                if (Request.Form["defTransfer"] != null)
                {
                    fDefTransfer = Request.Form["defTransfer"];
                }
                if (Request.Form["chkTransfer"] != null)
                {
                    fChkTransfer = Request.Form["chkTransfer"];
                }
                if (Request.Form["defRequest"] != null)
                {
                    fDefRequest = Request.Form["defRequest"];
                }
                if (Request.Form["chkRequest"] != null)
                {
                    fChkRequest = Request.Form["chkRequest"];
                }
                if (Request.Form["defAdjust"] != null)
                {
                    fDefAdjust = Request.Form["defAdjust"];
                }
                if (Request.Form["chkAdjust"] != null)
                {
                    fChkAdjust = Request.Form["chkAdjust"];
                }
                if (Request.Form["defPrefinish"] != null)
                {
                    fDefPrefinish = Request.Form["defPrefinish"];
                }
                if (Request.Form["chkPrefinish"] != null)
                {
                    fChkPrefinish = Request.Form["chkPrefinish"];
                }

                // Each comma-separated list is split into entries, and an absent field gives one
                // empty entry that matches nothing.
                arrHidSettingUnit = hidSettingUnitId.Split(',');
                arrSaveUnitPO = fChkPO.Split(',');
                arrSaveUnitStockCount = fChkStockCount.Split(',');
                arrSaveUnitReceive = fChkReceive.Split(',');
                arrSaveUnitTransfer = fChkTransfer.Split(',');
                arrSaveUnitRequest = fChkRequest.Split(',');
                arrSaveUnitAdjust = fChkAdjust.Split(',');
                arrSaveUnitPrefinish = fChkPrefinish.Split(',');

                // The matching per unit and document type is the same as in btnSave_Click,
                // including the example given there.
                for (Int32 pr = 0; pr < arrHidSettingUnit.Length; pr++)
                {
                    curSaveUnit = arrHidSettingUnit[pr].Split('_');

                    // The PO default is worked out the same way, and the row is stored with
                    // DocumentTypeID 1.
                    isDefault = "0";
                    for (Int32 pc = 0; pc < arrSaveUnitPO.Length; pc++)
                    {
                        if (fDefPO != "")
                        {
                            arrDataPO = fDefPO.Split('_');
                            if (curSaveUnit[0] == arrDataPO[0] &&
                                curSaveUnit[1] == arrDataPO[1] &&
                                curSaveUnit[2] == arrDataPO[2])
                            {
                                isDefault = "1";
                            }
                            else
                            {
                                isDefault = "0";
                            }
                        }

                        arrDataPO = arrSaveUnitPO[pc].Split('_');

                        if (curSaveUnit[0] == arrDataPO[0] &&
                            curSaveUnit[1] == arrDataPO[1] &&
                            curSaveUnit[2] == arrDataPO[2])
                        {
                            sql += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                            sql += "\r\n VALUES(1,1," + arrDataPO[0] + "," + arrDataPO[1] + "," + arrDataPO[2] + "," + isDefault + ",0);";
                            break;
                        }
                    }

                    isDefault = "0";
                    // Stock Count is 7, Receive 39, Transfer 3, Request 17, Adjust 0 and Prefinish
                    // 26 in the loops that follow.
                    for (Int32 pc = 0; pc < arrSaveUnitStockCount.Length; pc++)
                    {
                        if (fDefStockCount != "")
                        {
                            arrDataStockCount = fDefStockCount.Split('_');
                            if (curSaveUnit[0] == arrDataStockCount[0] &&
                                curSaveUnit[1] == arrDataStockCount[1] &&
                                curSaveUnit[2] == arrDataStockCount[2])
                            {
                                isDefault = "1";
                            }
                            else
                            {
                                isDefault = "0";
                            }
                        }

                        arrDataStockCount = arrSaveUnitStockCount[pc].Split('_');

                        if (curSaveUnit[0] == arrDataStockCount[0] &&
                            curSaveUnit[1] == arrDataStockCount[1] &&
                            curSaveUnit[2] == arrDataStockCount[2])
                        {
                            sql += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                            sql += "\r\n VALUES(1,7," + arrDataStockCount[0] + "," + arrDataStockCount[1] + "," + arrDataStockCount[2] + "," + isDefault + ",0);";
                            break;
                        }
                    }

                    isDefault = "0";
                    for (Int32 pc = 0; pc < arrSaveUnitReceive.Length; pc++)
                    {
                        if (fDefReceive != "")
                        {
                            arrDataReceive = fDefReceive.Split('_');
                            if (curSaveUnit[0] == arrDataReceive[0] &&
                                curSaveUnit[1] == arrDataReceive[1] &&
                                curSaveUnit[2] == arrDataReceive[2])
                            {
                                isDefault = "1";
                            }
                            else
                            {
                                isDefault = "0";
                            }
                        }

                        arrDataReceive = arrSaveUnitReceive[pc].Split('_');

                        if (curSaveUnit[0] == arrDataReceive[0] &&
                            curSaveUnit[1] == arrDataReceive[1] &&
                            curSaveUnit[2] == arrDataReceive[2])
                        {
                            sql += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                            sql += "\r\n VALUES(1,39," + arrDataReceive[0] + "," + arrDataReceive[1] + "," + arrDataReceive[2] + "," + isDefault + ",0);";
                            break;
                        }
                    }

                    isDefault = "0";
                    for (Int32 pc = 0; pc < arrSaveUnitTransfer.Length; pc++)
                    {
                        if (fDefTransfer != "")
                        {
                            arrDataTransfer = fDefTransfer.Split('_');
                            if (curSaveUnit[0] == arrDataTransfer[0] &&
                                curSaveUnit[1] == arrDataTransfer[1] &&
                                curSaveUnit[2] == arrDataTransfer[2])
                            {
                                isDefault = "1";
                            }
                            else
                            {
                                isDefault = "0";
                            }
                        }

                        arrDataTransfer = arrSaveUnitTransfer[pc].Split('_');

                        if (curSaveUnit[0] == arrDataTransfer[0] &&
                            curSaveUnit[1] == arrDataTransfer[1] &&
                            curSaveUnit[2] == arrDataTransfer[2])
                        {
                            sql += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                            sql += "\r\n VALUES(1,3," + arrDataTransfer[0] + "," + arrDataTransfer[1] + "," + arrDataTransfer[2] + "," + isDefault + ",0);";
                            break;
                        }
                    }

                    isDefault = "0";
                    for (Int32 pc = 0; pc < arrSaveUnitRequest.Length; pc++)
                    {
                        if (fDefRequest != "")
                        {
                            arrDataRequest = fDefRequest.Split('_');
                            if (curSaveUnit[0] == arrDataRequest[0] &&
                                curSaveUnit[1] == arrDataRequest[1] &&
                                curSaveUnit[2] == arrDataRequest[2])
                            {
                                isDefault = "1";
                            }
                            else
                            {
                                isDefault = "0";
                            }
                        }

                        arrDataRequest = arrSaveUnitRequest[pc].Split('_');

                        if (curSaveUnit[0] == arrDataRequest[0] &&
                            curSaveUnit[1] == arrDataRequest[1] &&
                            curSaveUnit[2] == arrDataRequest[2])
                        {
                            sql += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                            sql += "\r\n VALUES(1,17," + arrDataRequest[0] + "," + arrDataRequest[1] + "," + arrDataRequest[2] + "," + isDefault + ",0);";
                            break;
                        }
                    }

                    isDefault = "0";
                    for (Int32 pc = 0; pc < arrSaveUnitAdjust.Length; pc++)
                    {
                        if (fDefAdjust != "")
                        {
                            arrDataAdjust = fDefAdjust.Split('_');
                            if (curSaveUnit[0] == arrDataAdjust[0] &&
                                curSaveUnit[1] == arrDataAdjust[1] &&
                                curSaveUnit[2] == arrDataAdjust[2])
                            {
                                isDefault = "1";
                            }
                            else
                            {
                                isDefault = "0";
                            }
                        }

                        arrDataAdjust = arrSaveUnitAdjust[pc].Split('_');

                        if (curSaveUnit[0] == arrDataAdjust[0] &&
                            curSaveUnit[1] == arrDataAdjust[1] &&
                            curSaveUnit[2] == arrDataAdjust[2])
                        {
                            sql += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                            sql += "\r\n VALUES(1,0," + arrDataAdjust[0] + "," + arrDataAdjust[1] + "," + arrDataAdjust[2] + "," + isDefault + ",0);";
                            break;
                        }
                    }

                    isDefault = "0";
                    for (Int32 pc = 0; pc < arrSaveUnitPrefinish.Length; pc++)
                    {
                        if (fDefPrefinish != "")
                        {
                            arrDataPrefinish = fDefPrefinish.Split('_');
                            if (curSaveUnit[0] == arrDataPrefinish[0] &&
                                curSaveUnit[1] == arrDataPrefinish[1] &&
                                curSaveUnit[2] == arrDataPrefinish[2])
                            {
                                isDefault = "1";
                            }
                            else
                            {
                                isDefault = "0";
                            }
                        }

                        arrDataPrefinish = arrSaveUnitPrefinish[pc].Split('_');

                        if (curSaveUnit[0] == arrDataPrefinish[0] &&
                            curSaveUnit[1] == arrDataPrefinish[1] &&
                            curSaveUnit[2] == arrDataPrefinish[2])
                        {
                            sql += "\r\n INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)";
                            sql += "\r\n VALUES(1,26," + arrDataPrefinish[0] + "," + arrDataPrefinish[1] + "," + arrDataPrefinish[2] + "," + isDefault + ",0);";
                            break;
                        }
                    }
                }
                // sql holds at least the deletes whenever dt has rows. With no rows and nothing
                // ticked it stays empty, and the table is not redrawn.
                if (sql != "")
                {
                    db.sqlExecute(sql, conn);

                    dt = getProductRetailData(editId);
                    dtUnitSetting = getMaterialDocumentTypeUnitSetting(editId);

                    // Redraws from the database, so the table shows what was actually stored.
                    createSetUnitTable(dt, dtUnitSetting);
                }
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }
    /// <summary>
    /// Builds the HTML table of unit settings. For each unit row it writes a default radio and a
    /// tick box per document type column, plus a hidden hdId. All of these carry the value
    /// MaterialID_UnitSmallID_UnitLargeID, which the save code splits apart again. The table always
    /// has six data rows, real units first, and on error the HTML built so far is returned.
    /// </summary>
    protected StringBuilder genSetUnitTable(DataTable rs, DataTable rsUnitSetting)
    {
        StringBuilder strHtml = new StringBuilder();
        String isChecked = "";
        String isChecking = "";
        String isSelected = "";

        DataRow[] drChecking = null;

        try
        {
            // There are seven column groups in the order PO, Stock Count, Receive, Transfer,
            // Request, Adjust and Prefinish. Each group is a Def radio, a tick box and a spacer,
            // and the unit name comes last.
            strHtml.Append("<table class='text' cellspacing='0' align='Left' border='1' style='border-collapse:collapse;'>");
            strHtml.Append("<tbody>");
            strHtml.Append("<tr class='smallTdHeader' style='min-width:980px;color:White;background-color:" + columnHeaderColor + ";font-weight:bold;height: 40px;'>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Def</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>PO</th>");
            strHtml.Append("<th align='center' style='min-width:5px;'>&nbsp;</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Def</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Stock Count</th>");
            strHtml.Append("<th align='center' style='min-width:5px;'>&nbsp;</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Def</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Receive</th>");
            strHtml.Append("<th align='center' style='min-width:5px;'>&nbsp;</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Def</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Transfer</th>");
            strHtml.Append("<th align='center' style='min-width:5px;'>&nbsp;</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Def</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Request</th>");
            strHtml.Append("<th align='center' style='min-width:5px;'>&nbsp;</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Def</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Adjust</th>");
            strHtml.Append("<th align='center' style='min-width:5px;'>&nbsp;</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Def</th>");
            strHtml.Append("<th align='center' style='min-width:40px;'>Prefinish</th>");
            strHtml.Append("<th align='center' style='min-width:5px;'>&nbsp;</th>");
            strHtml.Append("<th align='center' style='min-width:100px;'>Unit</th>");            
            strHtml.Append("</tr>");

            // With no product loaded, six disabled placeholder rows are drawn. Browsers do not
            // post disabled inputs and these rows have no hdId, so they never reach the save code.
            if (rs.Rows.Count == 0)
            {
                for (Int32 unit = 0; unit < 6; unit++)
                {
                    strHtml.Append("<tr style='min-width:980px;height: 23px;'>");
                    strHtml.Append("<td align='center'><input type='radio' name='defPO' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkPO' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");
                    strHtml.Append("<td align='center'><input type='radio' name='defStockCount' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkStockCount' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");
                    strHtml.Append("<td align='center'><input type='radio' name='defReceive' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkReceive' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");
                    strHtml.Append("<td align='center'><input type='radio' name='defTransfer' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkTransfer' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");
                    strHtml.Append("<td align='center'><input type='radio' name='defRequest' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkRequest' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");
                    strHtml.Append("<td align='center'><input type='radio' name='defAdjust' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkAdjust' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");
                    strHtml.Append("<td align='center'><input type='radio' name='defPrefinish' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkPrefinish' value='" + unit + "' disabled></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");
                    // Placeholder row 0 is labelled as the small unit, and rows 1 to 5 as large
                    // units 1 to 5.
                    if (unit == 0) { strHtml.Append("<td align='left'>Unit Small</td>"); }
                    else { strHtml.Append("<td align='left'>Large " + unit + "</td>");
                    }
                    strHtml.Append("</tr>");
                }
            }
            else
            {
                Int32 MaterialId = 0;
                Int32 UnitSmallId = 0;
                Int32 UnitLargeId = 0;
                for (Int32 i = 0; i < rs.Rows.Count; i++)
                {
                    // The ids are reset for each row. A DBNull id becomes 0, so the filter text
                    // below stays a valid expression.
                    MaterialId = 0;
                    UnitSmallId = 0;
                    UnitLargeId = 0;

                    strHtml.Append("<tr style='min-width:980px;height: 23px;'>");
                    if (rs.Rows[i]["MaterialID"] != DBNull.Value)
                    {
                        MaterialId = Convert.ToInt32(rs.Rows[i]["MaterialID"]);
                    }
                    if (rs.Rows[i]["UnitSmallID"] != DBNull.Value)
                    {
                        UnitSmallId = Convert.ToInt32(rs.Rows[i]["UnitSmallID"]);
                    }
                    if (rs.Rows[i]["UnitLargeID"] != DBNull.Value)
                    {
                        UnitLargeId = Convert.ToInt32(rs.Rows[i]["UnitLargeID"]);
                    }

                    // Looks up the saved PO setting for this unit, for example MaterialID = 10 AND
                    // UnitSmallID = 3 AND SelectUnitLargeID = 8 AND DocumentTypeID = 1. A match
                    // ticks the box, and IsDefault 1 also selects the radio.
                    isChecking = "MaterialID = " + MaterialId.ToString();
                    isChecking += " AND UnitSmallID = " + UnitSmallId.ToString();
                    isChecking += " AND SelectUnitLargeID = " + UnitLargeId.ToString();
                    isChecking += " AND DocumentTypeID = 1";

                    drChecking = rsUnitSetting.Select(isChecking);

                    if (drChecking.GetUpperBound(0) >= 0)
                    {
                        isChecked = "checked";
                        if (drChecking[0]["IsDefault"].ToString() == "1") { isSelected = "checked"; }
                        else { isSelected = ""; };
                    }
                    else { isSelected = ""; isChecked = ""; }

                    // All radios in one column share a name, so at most one default per document
                    // type can be posted.
                    strHtml.Append("<td align='center'><input type='radio' name='defPO' value='" + rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + 
                        "_" + rs.Rows[i]["UnitLargeID"].ToString() +"' " + isSelected + "></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkPO' value='" + rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() +
                        "_" + rs.Rows[i]["UnitLargeID"].ToString() + "' " + isChecked + "></td>");
                    // The hidden id sits in the spacer cell after PO. There is one per real unit
                    // row, and together they make up HdId on postback.
                    strHtml.Append("<td align='center'><input type='hidden' name='hdId' value='" + rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() +
                        "_" + rs.Rows[i]["UnitLargeID"].ToString() + "' />&nbsp;</td>");

                    // Each column's DocumentTypeID must match the id used when saving: 7 Stock
                    // Count, 39 Receive, 3 Transfer, 17 Request, 0 Adjust and 26 Prefinish.
                    isChecking = "MaterialID = " + MaterialId.ToString();
                    isChecking += " AND UnitSmallID = " + UnitSmallId.ToString();
                    isChecking += " AND SelectUnitLargeID = " + UnitLargeId.ToString();
                    isChecking += " AND DocumentTypeID = 7";

                    drChecking = rsUnitSetting.Select(isChecking);

                    if (drChecking.GetUpperBound(0) >= 0)
                    {
                        isChecked = "checked";
                        if (drChecking[0]["IsDefault"].ToString() == "1") { isSelected = "checked"; }
                        else { isSelected = ""; };
                    }
                    else { isSelected = ""; isChecked = ""; }

                    strHtml.Append("<td align='center'><input type='radio' name='defStockCount' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isSelected + "></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkStockCount' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isChecked + "></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");

                    // Receive state is taken from settings with DocumentTypeID 39.
                    isChecking = "MaterialID = " + MaterialId.ToString();
                    isChecking += " AND UnitSmallID = " + UnitSmallId.ToString();
                    isChecking += " AND SelectUnitLargeID = " + UnitLargeId.ToString();
                    isChecking += " AND DocumentTypeID = 39";

                    drChecking = rsUnitSetting.Select(isChecking);

                    if (drChecking.GetUpperBound(0) >= 0)
                    {
                        isChecked = "checked";
                        if (drChecking[0]["IsDefault"].ToString() == "1") { isSelected = "checked"; }
                        else { isSelected = ""; };
                    }
                    else { isSelected = ""; isChecked = ""; }

                    strHtml.Append("<td align='center'><input type='radio' name='defReceive' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isSelected + "></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkReceive' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isChecked + "></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");

                    // Transfer state is taken from settings with DocumentTypeID 3.
                    isChecking = "MaterialID = " + MaterialId.ToString();
                    isChecking += " AND UnitSmallID = " + UnitSmallId.ToString();
                    isChecking += " AND SelectUnitLargeID = " + UnitLargeId.ToString();
                    isChecking += " AND DocumentTypeID = 3";

                    drChecking = rsUnitSetting.Select(isChecking);

                    if (drChecking.GetUpperBound(0) >= 0)
                    {
                        isChecked = "checked";
                        if (drChecking[0]["IsDefault"].ToString() == "1") { isSelected = "checked"; }
                        else { isSelected = ""; };
                    }
                    else { isSelected = ""; isChecked = ""; }

                    strHtml.Append("<td align='center'><input type='radio' name='defTransfer' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isSelected + "></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkTransfer' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isChecked + "></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");

                    // Request state is taken from settings with DocumentTypeID 17.
                    isChecking = "MaterialID = " + MaterialId.ToString();
                    isChecking += " AND UnitSmallID = " + UnitSmallId.ToString();
                    isChecking += " AND SelectUnitLargeID = " + UnitLargeId.ToString();
                    isChecking += " AND DocumentTypeID = 17";

                    drChecking = rsUnitSetting.Select(isChecking);

                    if (drChecking.GetUpperBound(0) >= 0)
                    {
                        isChecked = "checked";
                        if (drChecking[0]["IsDefault"].ToString() == "1") { isSelected = "checked"; }
                        else { isSelected = ""; };
                    }
                    else { isSelected = ""; isChecked = ""; }

                    strHtml.Append("<td align='center'><input type='radio' name='defRequest' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isSelected + "></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkRequest' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isChecked + "></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");

                    // Adjust state is taken from settings with DocumentTypeID 0.
                    isChecking = "MaterialID = " + MaterialId.ToString();
                    isChecking += " AND UnitSmallID = " + UnitSmallId.ToString();
                    isChecking += " AND SelectUnitLargeID = " + UnitLargeId.ToString();
                    isChecking += " AND DocumentTypeID = 0";

                    drChecking = rsUnitSetting.Select(isChecking);

                    if (drChecking.GetUpperBound(0) >= 0)
                    {
                        isChecked = "checked";
                        if (drChecking[0]["IsDefault"].ToString() == "1") { isSelected = "checked"; }
                        else { isSelected = ""; };
                    }
                    else { isSelected = ""; isChecked = ""; }

                    strHtml.Append("<td align='center'><input type='radio' name='defAdjust' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isSelected + "></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkAdjust' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isChecked + "></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");

                    // Prefinish state is taken from settings with DocumentTypeID 26.
                    isChecking = "MaterialID = " + MaterialId.ToString();
                    isChecking += " AND UnitSmallID = " + UnitSmallId.ToString();
                    isChecking += " AND SelectUnitLargeID = " + UnitLargeId.ToString();
                    isChecking += " AND DocumentTypeID = 26";

                    drChecking = rsUnitSetting.Select(isChecking);

                    if (drChecking.GetUpperBound(0) >= 0)
                    {
                        isChecked = "checked";
                        if (drChecking[0]["IsDefault"].ToString() == "1") { isSelected = "checked"; }
                        else { isSelected = ""; };
                    }
                    else { isSelected = ""; isChecked = ""; }

                    strHtml.Append("<td align='center'><input type='radio' name='defPrefinish' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isSelected + "></td>");
                    strHtml.Append("<td align='center'><input type='checkbox' name='chkPrefinish' value='" +
                        rs.Rows[i]["MaterialID"].ToString() + "_" + rs.Rows[i]["UnitSmallID"].ToString() + "_" + rs.Rows[i]["UnitLargeID"].ToString() +
                        "' " + isChecked + "></td>");
                    strHtml.Append("<td align='center'>&nbsp;</td>");

                    // The name column shows the unitlarge name, which is HTML-encoded before it
                    // goes into the markup.
                    strHtml.Append("<td align='left'>" + HttpUtility.HtmlEncode(rs.Rows[i]["UnitLargeName"].ToString()) + "</td>");

                    strHtml.Append("</tr>");
                }
                // Pads the table with disabled placeholders up to six rows, and their numbering
                // continues from the real row count. For example, 4 units give placeholders Large
                // 4 and Large 5.
                if (rs.Rows.Count < 6)
                {
                    for (Int32 unit = rs.Rows.Count; unit < 6; unit++)
                    {
                        strHtml.Append("<tr style='min-width:980px;height: 23px;'>");
                        strHtml.Append("<td align='center'><input type='radio' name='defPO' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'><input type='checkbox' name='chkPO' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'>&nbsp;</td>");
                        strHtml.Append("<td align='center'><input type='radio' name='defStockCount' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'><input type='checkbox' name='chkStockCount' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'>&nbsp;</td>");
                        strHtml.Append("<td align='center'><input type='radio' name='defReceive' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'><input type='checkbox' name='chkReceive' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'>&nbsp;</td>");
                        strHtml.Append("<td align='center'><input type='radio' name='defTransfer' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'><input type='checkbox' name='chkTransfer' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'>&nbsp;</td>");
                        strHtml.Append("<td align='center'><input type='radio' name='defRequest' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'><input type='checkbox' name='chkRequest' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'>&nbsp;</td>");
                        strHtml.Append("<td align='center'><input type='radio' name='defAdjust' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'><input type='checkbox' name='chkAdjust' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'>&nbsp;</td>");
                        strHtml.Append("<td align='center'><input type='radio' name='defPrefinish' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'><input type='checkbox' name='chkPrefinish' value='" + unit + "' disabled></td>");
                        strHtml.Append("<td align='center'>&nbsp;</td>");
                        if (unit == 0) { strHtml.Append("<td align='left'>Unit Small</td>"); }
                        else { strHtml.Append("<td align='left'>Large " + unit + "</td>");
                        }
                        strHtml.Append("</tr>");
                    }
                }
            }

            strHtml.Append("</tbody>");
            strHtml.Append("</table>");
        }
        catch (Exception ex)
        {
            // The partly built HTML is still returned, so the label can show an unclosed table.
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
        return strHtml;
    }

    /// <summary>
    /// Keeps only digits, comma, underscore, minus and dot, and drops every other character without
    /// replacing it. Null gives an empty string. For example, "12_3_45, 12_3_46" becomes
    /// "12_3_45,12_3_46", and "5 or 1" becomes "51".
    /// </summary>
    protected String cleanIdList(String value)
    {
        StringBuilder result = new StringBuilder();
        if (value != null)
        {
            foreach (Char ch in value)
            {
                if ((ch >= '0' && ch <= '9') || ch == ',' || ch == '_' || ch == '-' || ch == '.')
                {
                    result.Append(ch);
                }
            }
        }
        return result.ToString();
    }

    #region Search Data

    /// <summary>
    /// Returns a one-row table with a column named Curr plus tableField, such as CurrUnitLargeID,
    /// holding the highest id in use. If idrangetype has a row for tableName and idrange has a
    /// level-1 range for it, only ids between MinID and MaxID count, and MinID is returned when
    /// none exist. Otherwise the plain maximum is used, or 0 for an empty table. For a range of
    /// 1000 to 1999 with 1000 to 1005 used, it returns 1005.
    /// </summary>
    protected DataTable getCurrentIDWithTable(String tableName, String tableField)
    {
        String sql = "";

        DataTable dtRangeType = new DataTable();
        DataTable dtRange = new DataTable();
        DataTable dt = new DataTable();

        try
        {
            sql = "SELECT * FROM idrangetype WHERE description = '" + tableName + "'";
            dtRangeType = db.List(sql, conn);

            if (dtRangeType.Rows.Count > 0)
            {
                // Only the range for ProductLevelID 1 is looked up, and the first matching row is
                // used.
                sql = "SELECT * FROM idrange WHERE ProductLevelID = 1 AND IDRangeTypeID = " + dtRangeType.Rows[0]["IDRangeTypeID"].ToString();
                dtRange = db.List(sql, conn);

                if (dtRange.Rows.Count > 0)
                {
                    // IFNULL supplies MinID when no id falls in the range, because MAX over no
                    // rows is NULL.
                    sql = "SELECT IFNULL(MAX(" + tableField + ")," + dtRange.Rows[0]["MinID"].ToString() + ") AS Curr" + tableField + " FROM " +
                       tableName + " WHERE " + tableField + " BETWEEN " + dtRange.Rows[0]["MinID"].ToString() + " AND " + dtRange.Rows[0]["MaxID"].ToString();
                }
                else
                {
                    // With no range row, the whole table counts, and an empty table gives 0.
                    sql = "SELECT IFNULL(MAX(" + tableField + "),0) AS Curr" + tableField + " FROM " + tableName;
                }
            }
            else
            {
                sql = "SELECT IFNULL(MAX(" + tableField + "),0) AS Curr" + tableField + " FROM " + tableName;
            }
            dt = db.List(sql, conn);
        }
        catch (Exception ex)
        {
            // On error an empty table is returned. The callers read Rows[0] from it and throw.
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }            
        return dt;
    }

    /// <summary>
    /// Returns undeleted product groups, limited to the ProductLevelIDs in shopId when it is
    /// neither -1 nor empty; "3,4" gives AND ProductLevelID IN(3,4).
    /// </summary>
    protected DataTable getProductGroupByShopData(String shopId)
    {
        String sql = "SELECT * FROM productgroup WHERE deleted = 0";

        if (shopId != "-1" && shopId != "")
        {
            sql += "\r\n AND ProductLevelID IN(" + cleanIdList(shopId) + ")";
        }
        return db.List(sql, conn);
    }

    /// <summary>
    /// Returns undeleted product groups, optionally limited to a comma list of group ids such as
    /// 2,5.
    /// </summary>
    protected DataTable getProductGroupData(String groupId)
    {
        String sql = "SELECT * FROM productgroup WHERE deleted = 0";

        if (groupId != "-1" && groupId != "")
        {
            sql += "\r\n AND ProductGroupID IN(" + groupId + ")";
        }
        return db.List(sql, conn);
    }

    /// <summary>
    /// Returns the departments of the given group ids, or every undeleted department for -1 or an
    /// empty string.
    /// </summary>
    protected DataTable getProductDeptByGroupData(String groupId)
    {
        String sql = "SELECT * FROM productdept WHERE deleted = 0";

        if (groupId != "-1" && groupId != "")
        {
            sql += "\r\n AND ProductGroupID IN(" + groupId + ")";
        }
        return db.List(sql, conn);
    }
    
    /// <summary>
    /// Returns undeleted products with exactly this code, each joined to its barcode link and
    /// material. A product with no link still returns one row, with nulls in the joined columns.
    /// </summary>
    protected DataTable getProductCode(String productCode)
    {
        String sql = "SELECT * FROM products AS p";
        sql += "\r\n LEFT JOIN BarcodeDetail AS b ON(p.ProductID = b.ProductID)";
        sql += "\r\n LEFT JOIN materials AS m ON(b.MaterialID = m.MaterialID)";
        sql += "\r\n WHERE p.deleted = 0 AND p.ProductCode = '" + MySqlHelper.EscapeString(productCode) + "'";

        return db.List(sql, conn);
    }

    /// <summary>
    /// Works like getProductCode but matches the product barcode.
    /// </summary>
    protected DataTable getProductBarcode(String barcode)
    {
        String sql = "SELECT * FROM products AS p";
        sql += "\r\n LEFT JOIN BarcodeDetail AS b ON(p.ProductID = b.ProductID)";
        sql += "\r\n LEFT JOIN materials AS m ON(b.MaterialID = m.MaterialID)";
        sql += "\r\n WHERE p.deleted = 0 AND p.ProductBarcode = '" + MySqlHelper.EscapeString(barcode) + "'";

        return db.List(sql, conn);
    }

    /// <summary>
    /// Returns undeleted material groups, optionally limited to a comma list of ids.
    /// </summary>
    protected DataTable getMaterialGroupData(String groupId)
    {
        String sql = "SELECT * FROM materialgroup WHERE deleted = 0";

        if (groupId != "-1" && groupId != "")
        {
            sql += "\r\n AND MaterialGroupID IN(" + groupId + ")";
        }
        return db.List(sql, conn);
    }

    /// <summary>
    /// Returns the departments of the given material group ids, or every undeleted one for -1 or an
    /// empty string.
    /// </summary>
    protected DataTable getMaterialDeptByGroupData(String groupId)
    {
        String sql = "SELECT * FROM materialdept WHERE deleted = 0";

        if (groupId != "-1" && groupId != "")
        {
            sql += "\r\n AND MaterialGroupID IN(" + groupId + ")";
        }
        return db.List(sql, conn);
    }

    /// <summary>
    /// Returns every unit setting of the materials linked to the product through barcodedetail,
    /// across all document types. genSetUnitTable filters them per unit and type.
    /// </summary>
    protected DataTable getMaterialDocumentTypeUnitSetting(String productId)
    {
        String sql = "SELECT *";
        sql += "\r\n FROM barcodedetail AS b";
        sql += "\r\n JOIN materialdocumenttypeunitsetting AS us ON(b.MaterialID = us.MaterialID)";
        sql += "\r\n WHERE b.ProductID = " + cleanIdList(productId);

        return db.List(sql, conn);
    }

    /// <summary>
    /// Loads a product with its department, current main price, linked material and material
    /// department. It returns one row for each unitratio row that shares the material's small unit.
    /// Only undeleted products with IncreaseMaterialInStock = 1 are returned; the id goes through
    /// cleanIdList, and empty or -1 returns every such product.
    /// </summary>
    protected DataTable getProductRetailData(String id)
    {
        DataTable dt = new DataTable();
        try
        {
            String sql = "SELECT p.ProductID,p.ProductCode,p.ProductBarCode,p.ProductName,p.GolfBall,p.VATType,p.IncreaseMaterialInStock,p.SaleMode1,p.HasServiceCharge,";
            sql += "\r\n pd.ProductDeptID,pd.ProductDeptCode,pd.ProductDeptName,pd.ProductGroupID,pp.ProductPriceID,pp.ProductPrice,";
            sql += "\r\n m.MaterialID,m.MaterialCode,m.MaterialName,m.MaterialTaxType,md.MaterialDeptID,md.MaterialDeptCode,md.MaterialDeptName,md.MaterialGroupID,";
            // chkUnitLarge gives the unitratio's UnitLargeID its own name, separate from the
            // UnitLargeID columns that ur.* and ul.* both bring. The save code filters on this
            // name.
            sql += "\r\n ur.*,um.*,ul.*,ur.UnitLargeID AS chkUnitLarge";
            sql += "\r\n FROM products AS p";
            sql += "\r\n LEFT JOIN productdept AS pd ON(p.ProductDeptID = pd.ProductDeptID)";
            // Only a main, sale-mode-1 price that is valid at the current time joins. Otherwise
            // the price columns are null.
            sql += "\r\n LEFT JOIN productprice AS pp ON(p.ProductID = pp.ProductID AND pp.MainPrice = 1 AND pp.SaleMode = 1 AND pp.FromDate <= NOW() AND pp.ToDate >= NOW())";
            sql += "\r\n LEFT JOIN BarcodeDetail as b ON(p.ProductID = b.ProductID)";
            sql += "\r\n LEFT JOIN materials AS m ON(b.MaterialID = m.MaterialID)";
            sql += "\r\n LEFT JOIN materialdept AS md ON(m.MaterialDeptID = md.MaterialDeptID)";
            // Every ratio row of the material's small unit joins, so the small unit's own 1:1 row
            // and one row per large unit each give a result row.
            sql += "\r\n LEFT JOIN unitratio AS ur ON(m.UnitSmallID = ur.UnitSmallID)";

            sql += "\r\n LEFT JOIN unitsmall AS um ON(ur.UnitSmallID = um.UnitSmallID)";
            sql += "\r\n LEFT JOIN unitlarge AS ul ON(ur.UnitLargeID = ul.UnitLargeID)";
            sql += "\r\n WHERE p.deleted = 0 AND p.IncreaseMaterialInStock = 1";
            if (id != "" && id != "-1")
            {
                sql += "\r\n AND p.ProductID IN(" + cleanIdList(id) + ")";
            }
            
            dt = db.List(sql, conn);
        }
        catch (Exception ex)
        {
            // Errors leave an empty table. setProductRetail then keeps the form defaults, and
            // btnSave_Click builds no edit SQL.
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
        return dt;
    }
    #endregion Search Data
}
