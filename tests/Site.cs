/*
 * HTTP and database helpers for the tests. Site keeps one cookie-aware HttpClient that does not
 * follow redirects, so every response, including a 302, becomes a Page. Page parses the HTML with
 * regular expressions into the form fields a browser would submit, and Site.Post sends those back
 * with the test's changes replacing same-named fields. Page also extracts dropdown options, the
 * alert and redirect script, unit names and lbError text for assertions. Scalar runs one
 * parameterized statement directly against the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;

// Uses the running site as a browser does: reads a page's form fields and posts them back.
public class Site
{
    /// <summary>
    /// The environment variables SITE_URL and SITE_DB override these local defaults.
    /// </summary>
    public static readonly String BaseUrl = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
    public static readonly String DbConnection = Environment.GetEnvironmentVariable("SITE_DB") ??
        "Server=127.0.0.1;Port=3307;Database=pos;Uid=pos;Pwd=pos;CharSet=utf8mb4;";

    /// <summary>
    /// Cookies keep the session between requests, and with auto-redirect off, tests can assert a
    /// 302 and its Location.
    /// </summary>
    readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
    {
        BaseAddress = new Uri(BaseUrl)
    };

    public static String NewCode()
    {
        // Returns "T" plus the first 12 hex digits of a new GUID, 13 characters in all.
        return "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
    }

    public Page Get(String url)
    {
        return Send(new HttpRequestMessage(HttpMethod.Get, url), url);
    }

    public Page Post(Page page, Dictionary<String, String[]> changes)
    {
        // Every field named in the changes is dropped first, so a change replaces all old values
        // of that field (for example all ticked chkPO boxes) instead of adding to them.
        List<KeyValuePair<String, String>> fields = page.Fields.Where(f => !changes.ContainsKey(f.Key)).ToList();
        foreach (KeyValuePair<String, String[]> change in changes)
        {
            fields.AddRange(change.Value.Select(v => new KeyValuePair<String, String>(change.Key, v)));
        }
        // The form is always posted back to the URL the page was fetched from.
        return Send(new HttpRequestMessage(HttpMethod.Post, page.Url) { Content = new FormUrlEncodedContent(fields) }, page.Url);
    }

    Page Send(HttpRequestMessage request, String url)
    {
        HttpResponseMessage response = client.SendAsync(request).Result;
        return new Page(url, (Int32)response.StatusCode, response.Headers.Location?.ToString(), response.Content.ReadAsStringAsync().Result);
    }

    public static Object Scalar(String sql, params Object[] values)
    {
        using (MySqlConnection conn = new MySqlConnection(DbConnection))
        {
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            for (Int32 i = 0; i < values.Length; i++)
            {
                // Parameters are bound by position: the first value is @p0, the second @p1, and so
                // on.
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            // Returns null when the statement yields no row; COUNT(*) arrives as a long, which the
            // tests compare with 1L.
            return cmd.ExecuteScalar();
        }
    }
}

public class Page
{
    public readonly String Url;
    public readonly Int32 Status;
    public readonly String Location;
    public readonly String Html;
    public readonly List<KeyValuePair<String, String>> Fields = new List<KeyValuePair<String, String>>();

    public Page(String url, Int32 status, String location, String html)
    {
        Url = url;
        Status = status;
        Location = location;
        Html = html;
        // Quoted attribute values are consumed whole, so a '>' inside quotes does not end the tag.
        foreach (Match input in Regex.Matches(html, "<input((?:[^>\"']|\"[^\"]*\"|'[^']*')*)>"))
        {
            String attributes = input.Groups[1].Value;
            String type = Attribute(attributes, "type") ?? "text";
            String name = Attribute(attributes, "name");
            // This mirrors browser submission: unnamed, submit and disabled inputs and unchecked
            // radios or checkboxes are not sent; tests add buttons such as btnSave themselves.
            if (name == null || type == "submit" || attributes.Contains("disabled") ||
                ((type == "radio" || type == "checkbox") && !attributes.Contains("checked")))
            {
                continue;
            }
            Fields.Add(new KeyValuePair<String, String>(name, WebUtility.HtmlDecode(Attribute(attributes, "value") ?? "")));
        }
        foreach (Match select in Regex.Matches(html, "<select name=\"([^\"]*)\"(.*?)</select>", RegexOptions.Singleline))
        {
            // The selected option is used, else the first one; a select with no options
            // contributes no field.
            String selected = Options(select.Groups[1].Value).FirstOrDefault(o => o.Selected)?.Value ?? Options(select.Groups[1].Value).FirstOrDefault()?.Value;
            if (selected != null)
            {
                Fields.Add(new KeyValuePair<String, String>(select.Groups[1].Value, selected));
            }
        }
    }

    static String Attribute(String attributes, String name)
    {
        Match m = Regex.Match(attributes, "\\b" + name + "=(\"([^\"]*)\"|'([^']*)')");
        // Only one of the two groups matches, so concatenating them yields the value in whichever
        // quote style was used.
        return m.Success ? m.Groups[2].Value + m.Groups[3].Value : null;
    }

    public String Value(String name)
    {
        // SingleOrDefault throws when a name has several values, such as ticked checkboxes; use
        // Values for those.
        return Values(name).SingleOrDefault();
    }

    public String[] Values(String name)
    {
        return Fields.Where(f => f.Key == name).Select(f => f.Value).ToArray();
    }

    public List<Option> Options(String select)
    {
        Match m = Regex.Match(Html, "<select name=\"" + select + "\"(.*?)</select>", RegexOptions.Singleline);
        // The select is found by name, and its options are read only in this exact double-quoted
        // form.
        return Regex.Matches(m.Groups[1].Value, "<option( selected=\"selected\")? value=\"([^\"]*)\">([^<]*)</option>")
            .Select(o => new Option { Selected = o.Groups[1].Success, Value = o.Groups[2].Value, Text = WebUtility.HtmlDecode(o.Groups[3].Value) })
            .ToList();
    }

    public String Alert
    {
        // Returns an empty string when the page has no alert script, because an unmatched group's
        // Value is empty.
        get { return Regex.Match(Html, "alert\\('([^']*)'\\);(location\\.replace\\('([^']*)'\\);)?").Groups[1].Value; }
    }

    public String NextUrl
    {
        get { return Regex.Match(Html, "location\\.replace\\('([^']*)'\\);").Groups[1].Value; }
    }

    // The unit table's last column: the unit names of a product's units, "Unit Small" / "Large N" for empty rows.
    public String[] UnitRows
    {
        get { return Regex.Matches(Html, "<td align='left'>([^<]*)</td>").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray(); }
    }

    public String Error
    {
        // The non-greedy match stops at the first </span> after lbError.
        get { return Regex.Match(Html, "<span id=\"lbError\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value; }
    }
}

public class Option
{
    public Boolean Selected;
    public String Value;
    public String Text;
}
