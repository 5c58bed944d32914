// Stand-in for the milk producers' web portal, so that sElogak can run where the portal can't be
// reached. Written from what src/Elogak.cs calls: its pages hold only the ids, lists and buttons
// that the program works. It keeps the declarations in portal.xml in the current folder and prints
// one line for each declaration it deletes or submits. Usage: mono Portal.exe PORT
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Serialization;

namespace Portal
{
    /// <summary>
    /// A declaration's header, a month or a buyer line: the values of its form's fields, in their order.
    /// </summary>
    public class Line
    {
        public string[] values;
        public List<Line> lines = new List<Line>();
    }

    public class Declaration : Line
    {
        public int id;
        public bool submitted;
    }

    static class Program
    {
        const string edit = "MainContent_ctrlEdit_";
        static readonly string[] headerFields = { "comboYear", "comboPeriod", "comboELs" };
        static readonly string[] monthFields = { "comboMonth", "comboProduct", "txtTotalQuantityKG", "txtNumberOfAnimals", "comboIsMonthlyDelivery", "txtQuantityDeliveredKG", "txtQuantityDeliveredOrganic", "txtSelfProcessedKG", "txtAnimalFeedKG", "txtHouseholdConsumedKG", "txtDestroyedKG" };
        static readonly string[] buyerFields = { "txtIndustryAfm", "comboSelectedIndustry", "comboIsOrganic", "txtQuantityKG", "txtTotalPrice" };
        static readonly string[] yesNo = { "Ναι", "Όχι" };
        static readonly Dictionary<string, string[]> options = new Dictionary<string, string[]>
        {
            { "comboYear", Enumerable.Range(2020, DateTime.Now.Year - 2019).Select(y => y.ToString()).ToArray() },
            { "comboPeriod", new[] { "1ο Τρίμηνο", "2ο Τρίμηνο", "3ο Τρίμηνο", "4ο Τρίμηνο" } },
            { "comboELs", new[] { "EL-41-0123 Κτηνοτροφική μονάδα Λάρισας", "EL-41-0456 Κτηνοτροφική μονάδα Τυρνάβου" } },
            { "comboMonth", "Ιανουάριος Φεβρουάριος Μάρτιος Απρίλιος Μάιος Ιούνιος Ιούλιος Αύγουστος Σεπτέμβριος Οκτώβριος Νοέμβριος Δεκέμβριος".Split(' ') },
            { "comboProduct", new[] { "Αγελαδινό", "Πρόβειο", "Γίδινο" } },
            { "comboIsMonthlyDelivery", yesNo },
            { "comboIsOrganic", yesNo },
        };
        // Tax number and name of each buyer, one per line; a tax number may stand for several buyers.
        static readonly string[][] buyers = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "buyers.txt")).Where(l => !l.StartsWith("#")).Select(l => l.Split(';')).ToArray();
        static readonly XmlSerializer store = new XmlSerializer(typeof(List<Declaration>));
        static List<Declaration> declarations = new List<Declaration>();

        static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            if (File.Exists("portal.xml"))
                using (var reader = new StreamReader("portal.xml")) declarations = (List<Declaration>)store.Deserialize(reader);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                NameValueCollection form = ctx.Request.QueryString;
                if (ctx.Request.HttpMethod == "POST")
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                string html = Handle(Path.GetFileName(ctx.Request.Url.AbsolutePath), ctx.Request.QueryString, form, ctx.Response);
                if (html != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><meta charset='utf-8'><title>Μητρώο Παραγωγών Γάλακτος</title><style>ul{display:none}</style></head><body>"
                        + html + "<script>" + script + "</script></body></html>");
                    ctx.Response.ContentType = "text/html; charset=utf-8";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                ctx.Response.Close();
            }
        }

        // A combo's button opens and closes its list; choosing an entry shows it in the combo's text box.
        const string script = @"document.onclick = function (e) {
    var t = e.target, list;
    if (/_Button$/.test(t.id)) { list = document.getElementById(t.id.replace(/Button$/, 'OptionList')); list.style.display = list.style.display == 'block' ? 'none' : 'block'; }
    else if (t.tagName == 'LI') { list = t.parentNode; document.getElementById(list.id.replace(/OptionList$/, 'TextBox')).value = t.textContent; list.style.display = 'none'; }
};";

        static string Handle(string page, NameValueCollection query, NameValueCollection form, HttpListenerResponse response)
        {
            Declaration d = declarations.FirstOrDefault(x => x.id.ToString() == query["id"]);
            switch (page)
            {
                case "":
                    return "<div onclick=\"window.open('login')\">Σύνδεση ΜΟΝΟ για Παραγωγούς Γάλακτος</div>";
                case "login":
                    if (!string.IsNullOrEmpty(form["j_username"]) && !string.IsNullOrEmpty(form["j_password"]))
                        return "<form action='main'><button id='btn-submit'>Συνέχεια</button></form>";
                    return (form["j_username"] != null ? "<p>Λάθος όνομα χρήστη ή κωδικός</p>" : "")
                        + "<form method='post' action='login'><input id='j_username' name='j_username'><input id='j_password' name='j_password' type='password'><button id='btn-login-submit'>Σύνδεση</button></form>";
                case "main":
                    return "<form><div><a id='MainContent_newProducerDeliveryButton' href='new'>Νέα Δήλωση Παράδοσης</a></div><div></div><div><div></div><div><div></div><div><table><tbody><tr><td><div><div><table><tbody>"
                        + "<tr><th></th><th>Α/Α</th><th>Έτος</th><th>Τρίμηνο</th><th>Κατάσταση</th></tr>"
                        + string.Concat(declarations.Select(x => $"<tr><td><a href='decl?id={x.id}'>Προβολή</a></td><td>{x.id}</td><td>{Encode(x.values[0])}</td><td>{Encode(x.values[1])}</td><td>{(x.submitted ? "Υποβλήθηκε" : "Προσωρινή")}</td></tr>"))
                        + "</tbody></table></div></div></td></tr></tbody></table></div></div></div></form>";
                case "decl":
                    return "<p>" + Encode(Describe(d)) + "</p>" + (query["confirm"] == null
                        ? $"<a id='MainContent_btnDelete' href='decl?id={d.id}&confirm=1'>Διαγραφή</a>"
                        : $"Να διαγραφεί η δήλωση; <a id='MainContent_btnOkConfirmDeletion' href='delete?id={d.id}'>OK</a>");
                case "delete":
                    declarations.Remove(d);
                    return Saved("Διαγραφή", d, "main", response);
                case "new":
                    return "<form method='post' action='save'><h2 id='MainContent_lblPageHeader'>Νέα Δήλωση Παράδοσης</h2>"
                        + Field("MainContent_", "comboYear", null) + Field("MainContent_", "comboPeriod", null) + Field("MainContent_", "comboELs", null)
                        + "<button id='MainContent_btnSave'>Αποθήκευση</button></form>";
                case "save":
                    d = new Declaration { id = declarations.Select(x => x.id).DefaultIfEmpty().Max() + 1, values = headerFields.Select(n => form[n]).ToArray() };
                    declarations.Add(d);
                    return Saved(null, d, "edit?id=" + d.id, response);
                case "edit":
                    return "<h2 id='MainContent_lblPageHeader'>" + Encode(string.Join(" ", d.values)) + "</h2>"
                        + (query["show"] == "month" ? MonthPopup(d) : query["m"] != null ? BuyerPopup(d, query["m"], null) : Months(d));
                case "month":
                    d.lines.Add(new Line { values = monthFields.Select(n => form[n]).ToArray() });
                    return Saved(null, d, "edit?id=" + d.id, response);
                case "buyer":
                    if (form["op"] == "search")
                        return BuyerPopup(d, query["m"], form["txtIndustryAfm"]);
                    d.lines[int.Parse(query["m"])].lines.Add(new Line { values = buyerFields.Select(n => form[n]).ToArray() });
                    return Saved(null, d, "edit?id=" + d.id, response);
                case "submit":
                    d.submitted = true;
                    return Saved("Υποβολή", d, "main", response);
                default:
                    response.StatusCode = 404;
                    return "";
            }
        }

        /// <summary>
        /// Submitting and confirming a deletion are links, whose navigation has begun when the click
        /// returns: the program reads the main panel right after these clicks, without waiting.
        /// </summary>
        static string Months(Declaration d)
        {
            return "<table>" + string.Concat(d.lines.Select((m, k) =>
                    $"<tr><td><input type='button' value='Αγοραστές' onclick=\"location='edit?id={d.id}&m={k}'\"></td><td>{Upper(m.values[0] ?? "")}</td><td>{Encode(string.Join(" ", m.values.Skip(1)))}</td></tr>"
                    + string.Concat(m.lines.Select(b => "<tr><td></td><td></td><td>" + Encode(string.Join(" ", b.values)) + "</td></tr>"))))
                + $"</table><a id='{edit}btnShowMonthlyDeliveryPopup' href='edit?id={d.id}&show=month'>Νέος Μήνας</a>"
                + $" <a id='MainContent_btnSubmit' href='submit?id={d.id}'>Υποβολή</a>";
        }

        static string MonthPopup(Declaration d)
        {
            return $"<form method='post' action='month?id={d.id}'>" + string.Concat(monthFields.Select(n => Field(edit, n, null)))
                + $"<button id='{edit}btnSaveMonthlyDelivery'>Αποθήκευση</button></form>";
        }

        /// <summary>
        /// Before a search the buyer list is empty. One buyer with the tax number is chosen and locked;
        /// several stay open to choose from, the first chosen.
        /// </summary>
        static string BuyerPopup(Declaration d, string m, string afm)
        {
            string[] found = buyers.Where(b => b[0] == afm).Select(b => b[1]).ToArray();
            return $"<form method='post' action='buyer?id={d.id}&m={m}'>" + Field(edit, "txtIndustryAfm", afm)
                + $"<button id='{edit}btnSearchIndustry' name='op' value='search'>Αναζήτηση</button>"
                + Field(edit, "comboSelectedIndustry", found.FirstOrDefault(), found, found.Length == 1)
                + (found.Length == 1 ? $"<input type='hidden' name='comboSelectedIndustry' value='{Encode(found[0])}'>" : "")
                + Field(edit, "comboIsOrganic", null) + Field(edit, "txtQuantityKG", null) + Field(edit, "txtTotalPrice", null)
                + $"<button id='{edit}btnSavePerIndustryDelivery' name='op' value='save'>Αποθήκευση</button></form>";
        }

        static string Field(string prefix, string name, string value, string[] list = null, bool locked = false)
        {
            string id = prefix + name;
            if (!name.StartsWith("combo"))
                return $"<p>{name} <input id='{id}' name='{name}' value='{Encode(value)}'></p>";
            id += "_" + name;
            return $"<p>{name} <input id='{id}_TextBox' name='{name}' value='{Encode(value)}' readonly{(locked ? " disabled" : "")}><button type='button' id='{id}_Button'>▼</button>"
                + $"<ul id='{id}_OptionList'>" + string.Concat((list ?? options[name]).Select(o => "<li>" + Encode(o) + "</li>")) + "</ul></p>";
        }

        /// <summary>
        /// Keeps the declarations, prints the change when it is a deletion or a submission, and sends the browser on.
        /// </summary>
        static string Saved(string change, Declaration d, string next, HttpListenerResponse response)
        {
            using (var writer = new StreamWriter("portal.xml")) store.Serialize(writer, declarations);
            if (change != null) Console.WriteLine(change + ": " + Describe(d));
            response.Redirect(next);
            return null;
        }

        static string Describe(Declaration d)
        {
            return string.Join(" ", d.values) + ": " + string.Join(" | ", d.lines.Select(m => string.Join(" ", m.values)
                + string.Concat(m.lines.Select(b => " [" + string.Join(" ", b.values) + "]"))));
        }

        // The month in capitals as the portal shows it, without accents: "Μάιος" becomes "ΜΑΪΟΣ".
        static string Upper(string month)
        {
            return new string(month.Replace("άι", "αϊ").Replace('ς', 'σ').Normalize(NormalizationForm.FormD).Where(c => c != '\u0301').ToArray()).Normalize(NormalizationForm.FormC).ToUpperInvariant();
        }

        static string Encode(string s)
        {
            return HttpUtility.HtmlEncode(s ?? "");
        }
    }
}
