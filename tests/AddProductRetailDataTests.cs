/*
 * End-to-end tests of the add/edit product page and the product list. They drive the running site
 * over HTTP through Site and check the returned HTML, and in places the database through
 * Site.Scalar. Each test makes fresh codes with Site.NewCode so that rows from earlier runs do not
 * collide. AddProduct posts the add form, and the returned Page exposes the alert text and the
 * location.replace target, which tests fetch to open the edit page. Unit ids read from that page
 * are posted back in chk/def fields to set the unit settings for each document type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class AddProductRetailDataTests
{
    /// <summary>
    /// Because shopId=1 is used here, a successful add redirects to an edit URL ending in
    /// &amp;shopId=1.
    /// </summary>
    const String AddUrl = "addProductRetailData.aspx?add=1&shopId=1";
    /// <summary>
    /// These are the exact alert texts for a code or barcode that is already taken, and they are
    /// compared by equality.
    /// </summary>
    const String CodeInUse = "Existing Product Code!!!.Please Insert New Product Code.";
    const String BarcodeInUse = "Existing Product Barcode!!!.Please Insert New Product Barcode.";

    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own client and
    /// cookie container.
    /// </summary>
    readonly Site site = new Site();

    /// <summary>
    /// Pairs are read as name, value; a value containing '|' becomes several values for one field,
    /// so "a|b" posts the field twice, as checkbox groups need.
    /// </summary>
    static Dictionary<String, String[]> Form(params String[] pairs)
    {
        Dictionary<String, String[]> form = new Dictionary<String, String[]>();
        for (Int32 i = 0; i < pairs.Length; i += 2)
        {
            form[pairs[i]] = pairs[i + 1].Split('|');
        }
        return form;
    }

    // Saves a new product with a small unit and two large units through the add form; returns the Success page.
    Page AddProduct(String code, String barcode, String ratio2 = "24", String price = "25.50")
    {
        // The add form is fetched first so that its current fields are posted back alongside the
        // changes.
        Page add = site.Get(AddUrl);
        return site.Post(add, Form("btnSave", "x", "txtProductCode", code, "txtProductName", "น้ำส้ม " + code,
            "txtProductPrice", price, "txtProductBarcode", barcode, "txtUnitSmall", "ขวด", "txtUnitSmallBarcode", barcode,
            "txtUnitLarge1", "แพ็ค", "txtUnitLargeRatio1", "6", "txtUnitLarge2", "ลัง", "txtUnitLargeRatio2", ratio2));
    }

    Page AddAndOpen(String code)
    {
        // The code doubles as the barcode, which keeps both unique.
        Page saved = AddProduct(code, code);
        Assert.Equal("Success.", saved.Alert);
        return site.Get(saved.NextUrl);
    }

    // The unit table's "MaterialID_UnitSmallID_UnitLargeID" of each unit, small unit first.
    static String[] UnitIds(Page edit)
    {
        return edit.Values("hdId");
    }

    [Fact]
    public void AddFormOpensWithGroupsDeptsDefaultsAndEmptyUnitTable()
    {
        Page add = site.Get(AddUrl);

        // An empty lbError span means Page_Load threw no exception.
        Assert.Equal("", add.Error);
        Assert.Contains("รหัสสินค้า", add.Html);
        Assert.Equal(new[] { "เครื่องดื่ม", "ขนม" }, add.Options("ddListProductGroup").Select(o => o.Text));
        Assert.Equal(new[] { "น้ำอัดลม" }, add.Options("ddListProductDept").Select(o => o.Text));
        Assert.Equal(new[] { "วัตถุดิบเครื่องดื่ม", "วัตถุดิบขนม" }, add.Options("ddListMaterialGroup").Select(o => o.Text));
        // Material depts are checked by option value rather than by text.
        Assert.Equal(new[] { "1" }, add.Options("ddListMaterialDept").Select(o => o.Value));
        Assert.Equal("1", add.Value("radioVatType"));
        Assert.Equal("0", add.Value("radioProductType"));
        Assert.Equal("2", add.Value("radioMaterialVatType"));
        Assert.Equal("0", add.Value("radioServiceCharge"));
        // On an add form all six unit rows are empty, so each shows its placeholder name.
        Assert.Equal(new[] { "Unit Small", "Large 1", "Large 2", "Large 3", "Large 4", "Large 5" }, add.UnitRows);
        // Each unit row has 14 disabled radio or checkbox inputs, 84 in all; being disabled, none
        // of them reach Page.Fields.
        Assert.Equal(6 * 14, Regex.Matches(add.Html, "<input type='(radio|checkbox)' name='(def|chk)\\w+' value='\\d' disabled>").Count);
    }

    [Fact]
    public void GroupChangeReloadsThatGroupsDepts()
    {
        Page add = site.Get(AddUrl);

        // Posting __EVENTTARGET reproduces the dropdown's postback on change.
        Page productGroup = site.Post(add, Form("__EVENTTARGET", "ddListProductGroup", "ddListProductGroup", "2"));
        Assert.Equal(new[] { "ขนมขบเคี้ยว" }, productGroup.Options("ddListProductDept").Select(o => o.Text));

        // This posts from the previous result, so product group 2 is carried along and its dept
        // list must survive the material group change.
        Page materialGroup = site.Post(productGroup, Form("__EVENTTARGET", "ddListMaterialGroup", "ddListMaterialGroup", "2"));
        Assert.Equal(new[] { "2" }, materialGroup.Options("ddListMaterialDept").Select(o => o.Value));
        Assert.Equal(new[] { "ขนมขบเคี้ยว" }, materialGroup.Options("ddListProductDept").Select(o => o.Text));
    }

    [Fact]
    public void SavingNewProductStoresItAndOpensItsEditPage()
    {
        String code = Site.NewCode();

        Page saved = AddProduct(code, code);

        Assert.Equal("Success.", saved.Alert);
        Assert.Matches("^addProductRetailData\\.aspx\\?edit=\\d+&shopId=1$", saved.NextUrl);
        Page edit = site.Get(saved.NextUrl);
        Assert.Equal(code, edit.Value("txtProductCode"));
        Assert.Equal("น้ำส้ม " + code, edit.Value("txtProductName"));
        // A price of 25.50 comes back with four decimals.
        Assert.Equal("25.5000", edit.Value("txtProductPrice"));
        Assert.Equal("แพ็ค", edit.Value("txtUnitLarge1"));
        // Rows 4 to 6 keep their placeholders because only two large units were given.
        Assert.Equal(new[] { "ขวด", "แพ็ค", "ลัง", "Large 3", "Large 4", "Large 5" }, edit.UnitRows);
    }

    [Fact]
    public void CodeOrBarcodeInUseIsRefusedAndNothingIsSaved()
    {
        String code = Site.NewCode();
        Assert.Equal("Success.", AddProduct(code, code).Alert);

        String other = Site.NewCode();
        // The code is reused with a new barcode, then the barcode with a new code, and each must
        // be refused on its own.
        Assert.Equal(CodeInUse, AddProduct(code, other).Alert);
        Assert.Equal(BarcodeInUse, AddProduct(other, code).Alert);

        // Exactly one row holds the first code and none holds the other, so neither refused post
        // wrote anything.
        Assert.Equal(1L, Site.Scalar("SELECT COUNT(*) FROM products WHERE ProductCode = @p0 OR ProductBarcode = @p0", code));
        Assert.Equal(0L, Site.Scalar("SELECT COUNT(*) FROM products WHERE ProductCode = @p0 OR ProductBarcode = @p0", other));
    }

    [Fact]
    public void EditPageShowsUnitsRatiosInSettingsFormatAndTickedSettings()
    {
        Page edit = AddAndOpen(Site.NewCode());
        String[] units = UnitIds(edit);
        // The small unit plus two large units; each id splits on '_' into MaterialID, UnitSmallID
        // and UnitLargeID.
        Assert.Equal(3, units.Length);
        String[] small = units[0].Split('_');
        String[] large = units[2].Split('_');
        // Settings are written straight to the database: document type 39 as the default for the
        // second large unit, and type 26 as non-default for the small unit. The assertions below
        // read these back as Receive and Prefinish.
        Site.Scalar("INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)" +
            " VALUES(1,39,@p0,@p1,@p2,1,0)", large[0], large[1], large[2]);
        Site.Scalar("INSERT INTO materialdocumenttypeunitsetting(SettingGroupID,DocumentTypeID,MaterialID,UnitSmallID,SelectUnitLargeID,IsDefault,IsLockPrice)" +
            " VALUES(1,26,@p0,@p1,@p2,0,0)", small[0], small[1], small[2]);
        // The expected ratio text depends on the property table's MaterialQtyFormat, so the format
        // is read rather than written into the test.
        String format = (String)Site.Scalar("SELECT MaterialQtyFormat FROM property");

        // The page is reloaded so that it reflects the rows just inserted.
        edit = site.Get(edit.Url);

        Assert.Equal(6m.ToString(format), edit.Value("txtUnitLargeRatio1"));
        Assert.Equal(24m.ToString(format), edit.Value("txtUnitLargeRatio2"));
        Assert.Equal(units[2], edit.Value("chkReceive"));
        Assert.Equal(units[2], edit.Value("defReceive"));
        Assert.Equal(units[0], edit.Value("chkPrefinish"));
        // IsDefault 0 leaves the default radio unchecked, so no defPrefinish field is present.
        Assert.Null(edit.Value("defPrefinish"));
        // No setting exists for PO, so no PO box is ticked.
        Assert.Empty(edit.Values("chkPO"));
    }

    [Fact]
    public void SavingEditChangesProductAddsUnitAndStoresUnitSettings()
    {
        AddProduct(Site.NewCode(), Site.NewCode());
        Page edit = AddAndOpen(Site.NewCode());
        String[] units = UnitIds(edit);

        // Price and ratios use comma grouping, and the new unit name contains '<' and '>'; the
        // assertions expect the numbers parsed and the name shown back intact.
        Page saved = site.Post(edit, Form("btnSave", "x", "txtProductName", "ส้มคั้น", "txtProductPrice", "1,030.5", "txtUnitSmallBarcode", "8850002-01",
            "txtUnitLargeRatio1", "12", "txtUnitLarge3", "พาเลท <40 ลัง>", "txtUnitLargeRatio3", "1,000",
            "chkPO", units[0] + "|" + units[1], "defPO", units[1], "chkStockCount", units[1]));

        Assert.Equal("Success.", saved.Alert);
        // A saved edit returns to the list, whereas a saved add opens the edit page.
        Assert.Equal("listProductRetailData.aspx", saved.NextUrl);
        edit = site.Get(edit.Url);
        Assert.Equal("ส้มคั้น", edit.Value("txtProductName"));
        Assert.Equal("1,030.5000", edit.Value("txtProductPrice"));
        Assert.Equal("8850002-01", edit.Value("txtUnitSmallBarcode"));
        Assert.Equal("12.00", edit.Value("txtUnitLargeRatio1"));
        Assert.Equal("พาเลท <40 ลัง>", edit.Value("txtUnitLarge3"));
        Assert.Equal("1,000.00", edit.Value("txtUnitLargeRatio3"));
        Assert.Equal(new[] { "ขวด", "แพ็ค", "ลัง", "พาเลท <40 ลัง>", "Large 4", "Large 5" }, edit.UnitRows);
        Assert.Equal(new[] { units[0], units[1] }, edit.Values("chkPO"));
        Assert.Equal(units[1], edit.Value("defPO"));
        Assert.Equal(units[1], edit.Value("chkStockCount"));
        // chkStockCount is ticked without a defStockCount choice, so no default is stored.
        Assert.Null(edit.Value("defStockCount"));
    }

    [Fact]
    public void EditTakingAnotherProductsCodeIsRefused()
    {
        String taken = Site.NewCode();
        Assert.Equal("Success.", AddProduct(taken, taken).Alert);
        Page edit = AddAndOpen(Site.NewCode());

        // Only the code and name are changed, and after the refusal both must still hold their
        // saved values.
        Page saved = site.Post(edit, Form("btnSave", "x", "txtProductCode", taken, "txtProductName", "changed"));

        Assert.Equal(CodeInUse, saved.Alert);
        Page reopened = site.Get(edit.Url);
        Assert.Equal(edit.Value("txtProductCode"), reopened.Value("txtProductCode"));
        Assert.Equal(edit.Value("txtProductName"), reopened.Value("txtProductName"));
    }

    [Fact]
    public void GroupChangeWhileEditingKeepsTickedUnitSettings()
    {
        Page edit = AddAndOpen(Site.NewCode());
        String[] units = UnitIds(edit);

        // This postback carries no btnSave, yet the reopened page must show the transfer settings,
        // so the group change itself stores them.
        Page changed = site.Post(edit, Form("__EVENTTARGET", "ddListProductGroup", "ddListProductGroup", "2",
            "chkTransfer", units[2], "defTransfer", units[2]));

        Assert.Equal(units[2], changed.Value("chkTransfer"));
        Page reopened = site.Get(edit.Url);
        Assert.Equal(units[2], reopened.Value("chkTransfer"));
        Assert.Equal(units[2], reopened.Value("defTransfer"));
    }

    [Fact]
    public void CancelGoesToListWhichLinksSavedProductToItsEditPage()
    {
        String code = Site.NewCode();
        Page saved = AddProduct(code, code);
        // Splitting "addProductRetailData.aspx?edit=42&shopId=1" on '=' and '&' gives "42" at
        // index 1.
        String id = saved.NextUrl.Split('=', '&')[1];

        // The 302 is visible because Site's client does not follow redirects.
        Page cancelled = site.Post(site.Get(AddUrl), Form("btnCancel", "x"));

        Assert.Equal(302, cancelled.Status);
        Assert.EndsWith("listProductRetailData.aspx", cancelled.Location);
        Page list = site.Get("listProductRetailData.aspx");
        // The list was opened without shopId, so its links carry the default -1; the code and name
        // contain no HTML-special characters, so they appear unchanged.
        Assert.Contains("<a href='addProductRetailData.aspx?edit=" + id + "&amp;shopId=-1'>" + code + "</a></td><td>น้ำส้ม " + code + "</td>", list.Html);
        Assert.Contains("<a href='addProductRetailData.aspx?add=1&amp;shopId=-1'>", list.Html);
        // A shopId given in the query is carried into the list's links.
        Assert.Contains("shopId=1'>", site.Get("listProductRetailData.aspx?shopId=1").Html);
    }

    [Fact]
    public void ReaddingCodeOfProductWithDeletedMaterialReplacesIt()
    {
        String code = Site.NewCode();
        Page first = AddProduct(code, code);
        String oldId = first.NextUrl.Split('=', '&')[1];
        // The old product's materials are marked deleted through barcodedetail before the same
        // code is added again.
        Site.Scalar("UPDATE materials AS m JOIN barcodedetail AS b ON(m.MaterialID = b.MaterialID) SET m.Deleted = 1 WHERE b.ProductID = @p0", oldId);

        Page second = AddProduct(code, code);

        Assert.Equal("Success.", second.Alert);
        // A new ProductID is created, and the old product row is flagged Deleted = 1.
        Assert.NotEqual(first.NextUrl, second.NextUrl);
        Assert.Equal(1, Convert.ToInt32(Site.Scalar("SELECT Deleted FROM products WHERE ProductID = @p0", oldId)));
        Assert.Equal(code, site.Get(second.NextUrl).Value("txtProductCode"));
    }

    [Fact]
    public void EmptyPriceAndLargeUnitRatioAreStoredAsZero()
    {
        String code = Site.NewCode();

        // Both ratio2 and price are posted empty, while the unit name ลัง is still given.
        Page edit = site.Get(AddProduct(code, code, ratio2: "", price: "").NextUrl);

        Assert.Equal("0.0000", edit.Value("txtProductPrice"));
        Assert.Equal("ลัง", edit.Value("txtUnitLarge2"));
        Assert.Equal("0.00", edit.Value("txtUnitLargeRatio2"));
    }

    [Fact]
    public void FailedSaveShowsItsErrorAndNoSuccess()
    {
        String code = Site.NewCode();

        // A 16-digit price overflows the ProductPrice column; the MySQL error reaches lbError, and
        // no alert script is written.
        Page saved = AddProduct(code, code, price: "1000000000000000");

        Assert.Equal("", saved.Alert);
        Assert.Contains("Out of range value for column 'ProductPrice'", saved.Error);
    }
}
