/*
 * Automates data entry on a web portal through Selenium. On form load it reads settings from
 * sample.xml beside the executable, starts a browser driver and logs in. Then, for each record in
 * Step01.itm01, it deletes any existing row with the same year and period and files a new
 * declaration with its monthly entries and per-buyer rows. The driver, the two waits and the
 * script executor live in fields, so LoadDrivers must run before any other browser call. Pacing
 * relies on fixed sleeps scaled by mSpeed, progress goes to the text box and a daily log file, and
 * the run ends by killing chromedriver processes and exiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.IE;
using OpenQA.Selenium.Support.UI;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using OpenQA.Selenium.Interactions;

namespace sElogak
{
    public partial class Elogak : Form
    {
        /// <summary>
        /// Base delay in milliseconds, read from the settings; most pauses are multiples of it,
        /// e.g. with mSpeed 500 a call to mDelay(mSpeed * 10) sleeps five seconds.
        /// </summary>
        int mSpeed;
        /// <summary>
        /// Set once in LoadDrivers and used by every browser method that follows.
        /// </summary>
        IWebDriver driver;
        /// <summary>
        /// wait gives up after 30 seconds and waitMore after 180; waitMore is used only for the
        /// slower first landing page.
        /// </summary>
        WebDriverWait wait;
        WebDriverWait waitMore;
        /// <summary>
        /// Built with "as", so it is null if the driver does not implement script execution.
        /// </summary>
        IJavaScriptExecutor js;

        public Elogak()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the whole job synchronously on the UI thread during Load, so the window only
        /// repaints through the DoEvents call in mlog. The order is settings, driver, login, then a
        /// wait for the new-delivery button that marks the declarations list page. It never returns
        /// normally, because closeApplication ends the process.
        /// </summary>
        private void Elogak_Load(object sender, EventArgs e)
        {
            elgak m_pre = LoadSettings();
            mSpeed = m_pre.mSpeed;
            LoadDrivers(m_pre);
            GoToMainPanel(m_pre);
            mDelay(mSpeed * 2);
            // Throws WebDriverTimeoutException if the list page does not show within 30 seconds,
            // which leaves Load with an exception.
            wait.Until(d => d.FindElements(By.Id("MainContent_newProducerDeliveryButton")).Count > 0);
            // With no Step01 or no itm01 nothing is filed, but the completion message and log line
            // still appear.
            if (m_pre.Step01 != null && m_pre.Step01.itm01 != null)
            {
                FillStep01Itm01(m_pre);//Συλλογή Φύλλου Καταγραφής
            }
            MessageBox.Show("Η Μεταφορά των Δεδομένων Ολοκληρώθηκε");
            mlog("Η διαδικασία ολοκληρώθηκε με επιτυχία!");
            closeApplication();
        }

        /// <summary>
        /// Retry budget shared by openNewTab, findAndClickOptionByText and safetyClick. Each
        /// decrements it on failure and recurses while it stays above zero. openNewTab and
        /// safetyClick set it back to 4 on success.
        /// </summary>
        int tries = 4;
        /// <summary>
        /// Fixed 200 ms pause, independent of mSpeed, taken after opening a drop-down so its option
        /// list is rendered before an option is clicked.
        /// </summary>
        int minSpeed = 200;
        bool closeapp = false;

        /// <summary>
        /// Each record is first looked up in the existing declarations table by year (etos, third
        /// cell) and period (trimhno, fourth cell). A match is opened, deleted through the
        /// confirmation dialog and followed by a restart of the list. Without a match, a new
        /// declaration is opened and its header is filled and saved, and then
        /// EisagoghMhnieasDhloshs enters the monthly data.
        /// </summary>
        private void FillStep01Itm01(elgak m_pre)
        {
            mDelay(mSpeed * 2);
            foreach (var item in m_pre.Step01.itm01)
            {
                bool hasDeleted = false;
                // tr[1] is the header row, so the presence of tr[2] means there is at least one
                // data row to compare.
                if (CheckIfExist("/html[1]/body[1]/form[1]/div[3]/div[2]/div[2]/table[1]/tbody[1]/tr[1]/td[1]/div[1]/div[1]/table[1]/tbody[1]/tr[2]"))
                {
                    ReadOnlyCollection<IWebElement> trs = driver.FindElements(By.XPath("/html[1]/body[1]/form[1]/div[3]/div[2]/div[2]/table[1]/tbody[1]/tr[1]/td[1]/div[1]/div[1]/table[1]/tbody[1]/tr[position()>1]"));
                    foreach (var tr in trs)
                    {
                        // Contains makes this a substring test, so a cell only has to include the
                        // year and period text, not equal it.
                        if (tr.FindElement(By.XPath("td[3]")).Text.Contains(item.etos)
                            && tr.FindElement(By.XPath("td[4]")).Text.Contains(item.trimhno))
                        {
                            hasDeleted = true;
                            tr.FindElement(By.XPath("td[1]/a[1]")).Click();
                            wait.Until(d => d.FindElements(By.Id("MainContent_btnDelete")).Count > 0);
                            driver.FindElement(By.Id("MainContent_btnDelete")).Click();
                            wait.Until(d => d.FindElements(By.Id("MainContent_btnOkConfirmDeletion")).Count > 0);
                            driver.FindElement(By.Id("MainContent_btnOkConfirmDeletion")).Click();
                            // The recursive call starts the whole item list over against the
                            // refreshed list, so it also files every item and nothing is left to
                            // do here.
                            FillStep01Itm01(m_pre);
                            return;
                        }
                    }
                }

                if (!hasDeleted)
                {
                    // Each combo box is a button plus a ul option list: click the button, pause
                    // minSpeed, then click the li whose text contains the value.
                    driver.FindElement(By.Id("MainContent_newProducerDeliveryButton")).Click();
                    wait.Until(d => d.FindElements(By.Id("MainContent_lblPageHeader")).Count > 0);

                    driver.FindElement(By.Id("MainContent_comboYear_comboYear_Button")).Click();
                    mDelay(minSpeed);
                    // The value is placed inside a single-quoted XPath literal, so etos, trimhno
                    // and the monthly values must not contain a single quote, or FindElement
                    // throws.
                    driver.FindElement(By.XPath("//ul[@id='MainContent_comboYear_comboYear_OptionList']/li[contains(text(), '" + item.etos + "')]")).Click();
                    driver.FindElement(By.Id("MainContent_comboPeriod_comboPeriod_Button")).Click();
                    mDelay(minSpeed);
                    driver.FindElement(By.XPath("//ul[@id='MainContent_comboPeriod_comboPeriod_OptionList']/li[contains(text(), '" + item.trimhno + "')]")).Click();
                    driver.FindElement(By.Id("MainContent_comboELs_comboELs_Button")).Click();
                    mDelay(minSpeed);
                    // The third combo always takes its first option, whatever the record holds.
                    driver.FindElement(By.XPath("//ul[@id='MainContent_comboELs_comboELs_OptionList']/li[1]")).Click();
                    // Saving the header leads to the edit page whose monthly-delivery button
                    // EisagoghMhnieasDhloshs waits for.
                    driver.FindElement(By.Id("MainContent_btnSave")).Click();

                    EisagoghMhnieasDhloshs(item);
                }
            }
        }

        /// <summary>
        /// For each monthly entry it opens the monthly popup, picks month, product and the
        /// monthly-delivery choice, types the quantities and saves. Then, for each buyer of that
        /// month, it opens the per-buyer form from the month's grid row, finds the buyer and saves
        /// a row. It ends by submitting the declaration. item.mhniaia must not be null, or the
        /// foreach throws NullReferenceException.
        /// </summary>
        private void EisagoghMhnieasDhloshs(Step01Itm01 item)
        {
            foreach (var mhnas in item.mhniaia)
            {
                wait.Until(d => d.FindElements(By.Id("MainContent_ctrlEdit_btnShowMonthlyDeliveryPopup")).Count > 0);
                driver.FindElement(By.Id("MainContent_ctrlEdit_btnShowMonthlyDeliveryPopup")).Click();
                wait.Until(d => d.FindElements(By.Id("MainContent_ctrlEdit_comboMonth_comboMonth_Button")).Count > 0);
                driver.FindElement(By.Id("MainContent_ctrlEdit_comboMonth_comboMonth_Button")).Click();
                mDelay(minSpeed);
                driver.FindElement(By.XPath("//ul[@id='MainContent_ctrlEdit_comboMonth_comboMonth_OptionList']/li[contains(text(), '" + mhnas.mhnas + "')]")).Click();
                driver.FindElement(By.Id("MainContent_ctrlEdit_comboProduct_comboProduct_Button")).Click();
                mDelay(minSpeed);
                driver.FindElement(By.XPath("//ul[@id='MainContent_ctrlEdit_comboProduct_comboProduct_OptionList']/li[contains(text(), '" + mhnas.proion + "')]")).Click();
                // SendKeys types after any text already in a field, so each field has to open
                // empty for the entered value to be exact.
                driver.FindElement(By.Id("MainContent_ctrlEdit_txtTotalQuantityKG")).SendKeys(mhnas.posothta);
                driver.FindElement(By.Id("MainContent_ctrlEdit_txtNumberOfAnimals")).SendKeys(mhnas.arithmos_zvvn);
                driver.FindElement(By.Id("MainContent_ctrlEdit_comboIsMonthlyDelivery_comboIsMonthlyDelivery_Button")).Click();
                mDelay(minSpeed);
                driver.FindElement(By.XPath("//ul[@id='MainContent_ctrlEdit_comboIsMonthlyDelivery_comboIsMonthlyDelivery_OptionList']/li[contains(text(), '" + mhnas.protos_agorasths + "')]")).Click();
                driver.FindElement(By.Id("MainContent_ctrlEdit_txtQuantityDeliveredKG")).SendKeys(mhnas.mh_bio);
                driver.FindElement(By.Id("MainContent_ctrlEdit_txtQuantityDeliveredOrganic")).SendKeys(mhnas.bio);
                driver.FindElement(By.Id("MainContent_ctrlEdit_txtSelfProcessedKG")).SendKeys(mhnas.posothta_meta);
                driver.FindElement(By.Id("MainContent_ctrlEdit_txtAnimalFeedKG")).SendKeys(mhnas.neara_zva);
                driver.FindElement(By.Id("MainContent_ctrlEdit_txtHouseholdConsumedKG")).SendKeys(mhnas.oikiakh);
                driver.FindElement(By.Id("MainContent_ctrlEdit_txtDestroyedKG")).SendKeys(mhnas.katastrofh);
                mDelay(minSpeed);
                driver.FindElement(By.Id("MainContent_ctrlEdit_btnSaveMonthlyDelivery")).Click();
                mDelay(mSpeed);
                // Blocks until the popup's save button is gone, meaning the popup has closed after
                // saving.
                WaitToDisappear("MainContent_ctrlEdit_btnSaveMonthlyDelivery");

                if (mhnas.agorasths != null)
                {
                    foreach (var agorasths in mhnas.agorasths)
                    {
                        mDelay(mSpeed);
                        WaitToDisappear("MainContent_ctrlEdit_btnSavePerIndustryDelivery");
                        // The grid shows month names in capitals, hence the conversion, e.g.
                        // "Μάιος" becomes "ΜΑΪΟΣ". When several cells match, the last one is used,
                        // and the button in the cell just before it opens that row's per-buyer
                        // form.
                        wait.Until(d => d.FindElements(By.XPath("//td[contains(text(),'" + mhnasUppercase(mhnas.mhnas) + "')]")).Count > 0);
                        mDelay(mSpeed);
                        ReadOnlyCollection<IWebElement> tds = driver.FindElements(By.XPath("//td[contains(text(),'" + mhnasUppercase(mhnas.mhnas) + "')]"));
                        tds[tds.Count - 1].FindElement(By.XPath("preceding-sibling::td[1]/input[1]")).Click();
                        wait.Until(d => d.FindElements(By.Id("MainContent_ctrlEdit_txtIndustryAfm")).Count > 0);

                        mDelay(mSpeed * 2);
                        driver.FindElement(By.Id("MainContent_ctrlEdit_txtIndustryAfm")).SendKeys(agorasths.afm_agorasth);

                        mDelay(minSpeed);
                        driver.FindElement(By.Id("MainContent_ctrlEdit_btnSearchIndustry")).Click();
                        // A long pause of five times mSpeed gives the search time to update the
                        // selected-industry combo before its state is read.
                        mDelay(mSpeed * 5);

                        // If that combo is still enabled after the search, a modal message asks
                        // the user to pick the first buyer in the browser. Automation resumes only
                        // after OK is pressed.
                        if (driver.FindElement(By.Id("MainContent_ctrlEdit_comboSelectedIndustry_comboSelectedIndustry_TextBox")).GetAttribute("disabled") == null)
                            MessageBox.Show("Παρακαλώ επιλέξτε Πρώτο Αγοραστή και ΜΕΤΑ πατήστε OK");
                        driver.FindElement(By.Id("MainContent_ctrlEdit_comboIsOrganic_comboIsOrganic_Button")).Click();
                        mDelay(minSpeed);
                        driver.FindElement(By.XPath("//ul[@id='MainContent_ctrlEdit_comboIsOrganic_comboIsOrganic_OptionList']/li[contains(text(), '" + agorasths.bio + "')]")).Click();
                        driver.FindElement(By.Id("MainContent_ctrlEdit_txtQuantityKG")).SendKeys(agorasths.posothta);
                        driver.FindElement(By.Id("MainContent_ctrlEdit_txtTotalPrice")).SendKeys(agorasths.axia);
                        mDelay(minSpeed);
                        driver.FindElement(By.Id("MainContent_ctrlEdit_btnSavePerIndustryDelivery")).Click();
                        mDelay(mSpeed);
                    }
                }
            }
            // The last per-buyer popup has to close before the submit button is clicked.
            mDelay(mSpeed);
            WaitToDisappear("MainContent_ctrlEdit_btnSavePerIndustryDelivery");
            driver.FindElement(By.Id("MainContent_btnSubmit")).Click();
        }

        /// <summary>
        /// Converts a Greek month name to the accent-free capital form shown in the grid, keeping
        /// the diaeresis in ΜΑΪΟΣ. Any other string is returned unchanged, so a misspelt month
        /// makes the grid wait time out after 30 seconds.
        /// </summary>
        private string mhnasUppercase(string mhnas)
        {
            if (mhnas == "Ιανουάριος") { mhnas = "ΙΑΝΟΥΑΡΙΟΣ"; }
            else if (mhnas == "Φεβρουάριος") { mhnas = "ΦΕΒΡΟΥΑΡΙΟΣ"; }
            else if (mhnas == "Μάρτιος") { mhnas = "ΜΑΡΤΙΟΣ"; }
            else if (mhnas == "Απρίλιος") { mhnas = "ΑΠΡΙΛΙΟΣ"; }
            else if (mhnas == "Μάιος") { mhnas = "ΜΑΪΟΣ"; }
            else if (mhnas == "Ιούνιος") { mhnas = "ΙΟΥΝΙΟΣ"; }
            else if (mhnas == "Ιούλιος") { mhnas = "ΙΟΥΛΙΟΣ"; }
            else if (mhnas == "Αύγουστος") { mhnas = "ΑΥΓΟΥΣΤΟΣ"; }
            else if (mhnas == "Σεπτέμβριος") { mhnas = "ΣΕΠΤΕΜΒΡΙΟΣ"; }
            else if (mhnas == "Οκτώβριος") { mhnas = "ΟΚΤΩΒΡΙΟΣ"; }
            else if (mhnas == "Νοέμβριος") { mhnas = "ΝΟΕΜΒΡΙΟΣ"; }
            else if (mhnas == "Δεκέμβριος") { mhnas = "ΔΕΚΕΜΒΡΙΟΣ"; }
            return mhnas;
        }

        /// <summary>
        /// Polls by recursing every mSpeed * 4 ms while the element is still found, with no upper
        /// bound, and returns at once if the element is absent. Each poll adds a stack frame.
        /// </summary>
        private void WaitToDisappear(string id)
        {
            if (IsElementPresent(By.Id(id)))
            {
                mDelay(mSpeed * 4);
                WaitToDisappear(id);
            }
        }
        /// <summary>
        /// Takes the file name after the last backslash, e.g. "C:\a\b.pdf" gives index 4 + 1 = 5
        /// and then "b.pdf". A path with no backslash gives index 0 and keeps the whole string. It
        /// then re-checks every mSpeed * 10 ms until the first input in the first div of the
        /// element's parent shows that name.
        /// </summary>
        private void checkAndWait(string id, string val)
        {
            mDelay(mSpeed * 10);
            int slashind = val.LastIndexOf("\\") + 1;
            string filename = val.Substring(slashind, val.Length - slashind);
            IWebElement elem = driver.FindElement(By.Id(id));
            IWebElement parentelem = elem.FindElement(By.XPath("./.."));
            string snd = parentelem.FindElement(By.XPath("./div[1]/input[1]")).GetAttribute("value");
            if (snd != filename)
            {
                checkAndWait(id, val);
            }
        }
        /// <summary>
        /// Looks at the parent of the first option; while that parent has disabled="true" it waits
        /// and retries, spending tries. When the budget runs out, tries is reset to 4 and nothing
        /// is clicked. Otherwise it runs the search, and if the search throws it tries once more
        /// after mSpeed * 6.
        /// </summary>
        private void findAndClickOptionByText(string findtxt, string optionsXpath)
        {
            wait.Until(d => d.FindElements(By.XPath(optionsXpath)).Count > 0);
            IWebElement firstoption = driver.FindElement(By.XPath(optionsXpath));
            firstoption = firstoption.FindElement(By.XPath("./.."));
            if (firstoption.GetAttribute("disabled") != null && firstoption.GetAttribute("disabled") == "true")
            {
                mDelay(mSpeed * 2);
                tries--;
                if (tries > 0) findAndClickOptionByText(findtxt, optionsXpath);
                else tries = 4;
            }
            else
            {
                mDelay(mSpeed * 2);
                try
                {
                    findAndClickOptionByTextForeach(findtxt, optionsXpath);
                }
                catch
                {
                    mDelay(mSpeed * 6);
                    findAndClickOptionByTextForeach(findtxt, optionsXpath);
                }
            }
        }

        /// <summary>
        /// Clicks the parent of the first option whose text contains findtxt, then the option
        /// itself. nullcount starts at 1, so the scan stops at the second option with empty text.
        /// With no match and more than 8 characters, one character is dropped and the search
        /// repeats. E.g. a 10-character text is tried at 10, 9 and then 8 characters, after which
        /// the user is asked to pick the value manually.
        /// </summary>
        private void findAndClickOptionByTextForeach(string findtxt, string optionsXpath)
        {
            ReadOnlyCollection<IWebElement> options = driver.FindElements(By.XPath(optionsXpath));
            bool found = false;
            int nullcount = 1;
            foreach (IWebElement opt in options)
            {
                try
                {
                    // The result is discarded; this first read only catches a failing Text read
                    // and pauses before the real read below.
                    opt.Text.Contains(findtxt);
                }
                catch
                {
                    mDelay(mSpeed * 2);
                }
                if (opt.Text.Contains(findtxt))
                {
                    wait.Until(d => opt.FindElements(By.XPath("./..")).Count > 0);
                    mDelay(mSpeed);
                    opt.FindElement(By.XPath("./..")).Click();
                    opt.Click();
                    found = true;
                    break;
                }
                else if (opt.Text == null || opt.Text == "")
                {
                    if (nullcount == 0)
                    {
                        break;
                    }
                    else
                    {
                        nullcount--;
                    }
                }
            }
            if (!found && findtxt.Length > 8)
            {
                findtxt = findtxt.Remove(findtxt.Length - 1, 1);
                findAndClickOptionByTextForeach(findtxt, optionsXpath);
            }
            else if (!found)
            {
                // Needs at least one option, or the indexing throws. The list's container is shown
                // red, the label in its parent names the field in the message, and the background
                // is set to white again after OK.
                IWebElement noVal = options[0].FindElement(By.XPath("./.."));
                js.ExecuteScript("arguments[0].style.backgroundColor='red';", noVal);
                IWebElement noValPare = noVal.FindElement(By.XPath("./.."));
                noValPare = noValPare.FindElement(By.XPath("./label[1]"));
                MessageBox.Show("Παρακαλώ επιλέξτε τιμή στο πεδίο " + noValPare.Text + " και ΜΕΤΑ πατήστε OK");
                js.ExecuteScript("arguments[0].style.backgroundColor='white';", noVal);
            }
        }
        /// <summary>
        /// Matches the value attribute exactly; if no option matches, nothing is clicked and no
        /// error is raised.
        /// </summary>
        private void findAndClickOptionByValue(string findval, string optionsXpath)
        {
            wait.Until(d => d.FindElements(By.XPath(optionsXpath)).Count > 0);
            mDelay(mSpeed * 2);
            ReadOnlyCollection<IWebElement> options = driver.FindElements(By.XPath(optionsXpath));
            foreach (IWebElement opt in options)
            {
                if (opt.GetAttribute("value") == findval)
                {
                    wait.Until(d => opt.FindElements(By.XPath("./..")).Count > 0);
                    mDelay(mSpeed);
                    opt.FindElement(By.XPath("./..")).Click();
                    opt.Click();
                    break;
                }
            }
        }
        /// <summary>
        /// Sets the DOM value property through script, as setValueOfElementId does by id, so no key
        /// events fire for the page to react to.
        /// </summary>
        private void setValueOfElementXpath(string xPath, string mValue)
        {
            IWebElement aFileUploader = driver.FindElement(By.XPath(xPath));
            js.ExecuteScript("arguments[0].value=arguments[1];", aFileUploader, mValue);
        }

        private void setValueOfElementId(string id, string mValue)
        {
            IWebElement aFileUploader = driver.FindElement(By.Id(id));
            js.ExecuteScript("arguments[0].value=arguments[1];", aFileUploader, mValue);
        }

        /// <summary>
        /// Reads the whole file into a string and deserializes it into an elgak with XmlSerializer.
        /// </summary>
        elgak LoadSettings()
        {
            elgak m_pre = new elgak();
            string xml = "";
            XmlSerializer serializer;

            // Application.Exit does not stop this method, so the process is ended here when the
            // file is absent.
            if (!File.Exists(Application.StartupPath + "\\sample.xml"))
            {
                string mEr = "Δεν βρέθηκε το αρχείο sample.xml! H εφαρμογή θα τερματιστεί!";
                mlog(mEr);
                MessageBox.Show(mEr, @"Προσοχή!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                Environment.Exit(1);
            }

            using (StreamReader stream = new StreamReader(Application.StartupPath + "\\sample.xml"))
            {
                xml = stream.ReadToEnd();
            }

            serializer = new XmlSerializer(typeof(elgak));
            using (TextReader reader = new StringReader(xml))
            {
                // On a format error the exception is rethrown after the message, so it leaves
                // Elogak_Load unhandled.
                try
                {
                    m_pre = (elgak)serializer.Deserialize(reader);
                }
                catch (Exception ex)
                {
                    mlog(ex.Message);
                    string mEr = "Tο αρχείο sample.xml δεν έχει την αναμενόμενη μορφή!" + Environment.NewLine + ex.Message + Environment.NewLine + "H εφαρμογή θα τερματιστεί!";
                    MessageBox.Show(mEr, @"Προσοχή!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Application.Exit();
                    throw;
                }
            }
            return m_pre;
        }

        /// <summary>
        /// Writes each line to the text box first and calls DoEvents so it shows while the UI
        /// thread is blocked. It then appends the line, with a time stamp, to one log file per day
        /// in the startup folder, opening and closing the file on every call.
        /// </summary>
        void mlog(string s)
        {
            txtLog.AppendText(s + Environment.NewLine);
            Application.DoEvents();

            StreamWriter sw = null;
            string fileName = "Log_" + DateTime.Now.ToString("yy.MM.dd") + ".txt";
            string path = Path.Combine(Application.StartupPath, fileName);
            sw = new StreamWriter(path, true, Encoding.UTF8);

            s = DateTime.Now.ToString("yy.MM.dd HH:mm:ss") + " " + s;
            sw.WriteLine(s);
            sw.Close();
        }

        /// <summary>
        /// Blocks the calling thread, which here is the UI thread.
        /// </summary>
        void mDelay(int aDelay = 1000)
        {
            Thread.Sleep(aDelay);
        }

        /// <summary>
        /// The Chrome options and the quiet driver service are built every time but used only for
        /// "chrome". Any other mBrowser value except "firefox", including null, selects Internet
        /// Explorer.
        /// </summary>
        void LoadDrivers(elgak m_pre)
        {
            var option = new ChromeOptions();
            option.AddArgument("--disable-search-engine-choice-screen");
            option.AddArgument("-start-maximized");
            ChromeDriverService mservice = ChromeDriverService.CreateDefaultService();
            mservice.SuppressInitialDiagnosticInformation =true;
            mservice.HideCommandPromptWindow = true;

            if (m_pre.mBrowser == "chrome")
            {
                try
                {
                    driver = new ChromeDriver(mservice, option);
                }
                catch (Exception e)
                {
                    mlog(e.Message);
                    string mEr = "Η έκδοση του chromedriver δεν είναι συμβατή με αυτή του chrome!" + Environment.NewLine + e.Message
                        + Environment.NewLine + "Επίλυση!" + Environment.NewLine +
                    "Πηγαίνεται στην διεύθυνση https://chromedriver.chromium.org/downloads επιλέξτε στο 'If you are using Chrome version xxx, please download ChromeDriver xxx.x.xxxx.xx' την έκδοση του chrome που αναφέρεται παραπάνω (Current browser version is xxx.x.xxxx.xxx). Έπειτα κατεβάζετε το chromedriver_win32.zip, κάνετε αποσυμπίεση, αντιγραφή και επικόλληση στη θέση C:\\Geoponos\\Robo και είναι έτοιμο!";
                    MessageBox.Show(mEr, @"Προσοχή!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // closeApplication ends the process, so the waits below are never built around
                    // a null driver.
                    closeApplication();
                }
            }
            else if (m_pre.mBrowser == "firefox")
            {
                driver = new FirefoxDriver();
            }
            else
            {
                driver = new InternetExplorerDriver();
                driver.Manage().Timeouts().ImplicitWait.Add(new TimeSpan(0, 0, 50));
            }
            wait = new WebDriverWait(driver, TimeSpan.FromSeconds(30));
            waitMore = new WebDriverWait(driver, TimeSpan.FromSeconds(180));
            js = driver as IJavaScriptExecutor;
        }

        private void closeApplication()
        {
            // Firefox and Internet Explorer are quit through their driver; every chromedriver process
            // on the machine is killed by name, not only the one started here.
            if (!(driver is ChromeDriver)) driver?.Quit();
            Process[] ps = Process.GetProcessesByName("chromedriver");
            foreach (Process p in ps) p.Kill();
            mlog("chromedriver Killed");
            // The exit code is 0 on every path that reaches here, including the driver failure.
            Environment.Exit(0);
        }

        /// <summary>
        /// mStartPage replaces the default start page when it is non-empty. The producers' login
        /// link gets up to 180 seconds to appear; after it is clicked, the login form is expected
        /// in the newest window.
        /// </summary>
        void GoToMainPanel(elgak m_pre)
        {
            string startPage = "https://srv-web.elogak.gr/artemis/";
            if (!string.IsNullOrEmpty(m_pre.mStartPage)) startPage = m_pre.mStartPage;
            mlog("Procedure Started");
            driver.Navigate().GoToUrl(startPage);
            waitMore.Until(d => d.FindElements(By.XPath("//div[contains(text(),'Σύνδεση ΜΟΝΟ για Παραγωγούς Γάλακτος')]")).Count > 0);
            driver.FindElement(By.XPath("//div[contains(text(),'Σύνδεση ΜΟΝΟ για Παραγωγούς Γάλακτος')]")).Click();
            mDelay(mSpeed * 10);
            openNewTab();
            mDelay(minSpeed);
            wait.Until(d => d.FindElements(By.Id("j_username")).Count > 0);
            // Credentials are written into the fields and the form is submitted by script rather
            // than by typing.
            js.ExecuteScript("document.getElementById('j_username').value = arguments[0];", m_pre.mUsername);
            js.ExecuteScript("document.getElementById('j_password').value = arguments[0];", m_pre.mPassword);
            js.ExecuteScript("document.getElementById('btn-login-submit').click();");
            
            mlog("Logged In!");
            mDelay(mSpeed * 3);
            // A btn-submit button, if present after login, is clicked to move past that page.
            if (IsElementPresent(By.Id("btn-submit")))
            {
                js.ExecuteScript("document.getElementById('btn-submit').click();");
            }
            
        }

        /// <summary>
        /// Switches to the last window handle and waits for the login button. On failure it waits
        /// mSpeed * 30, logs and retries while tries stays above zero. After the last failure it
        /// returns quietly, and the wait for j_username in GoToMainPanel then times out.
        /// </summary>
        void openNewTab()
        {
            try
            {
                driver.SwitchTo().Window(driver.WindowHandles.Last());
                wait.Until(d => d.FindElements(By.Id("btn-login-submit")).Count > 0);
                tries = 4;
            }
            catch (Exception)
            {
                mDelay(mSpeed * 30);
                mlog("Επανάληψη ανήγματος νέου παραθύρου");
                tries--;
                if (tries > 0) openNewTab();
            }
        }

        /// <summary>
        /// Only NoSuchElementException maps to false; any other exception propagates. CheckIfExist
        /// runs the same test for an XPath string.
        /// </summary>
        bool IsElementPresent(By by)
        {
            try
            {
                driver.FindElement(by);
                return true;
            }
            catch (NoSuchElementException)
            {
                return false;
            }
        }

        bool CheckIfExist(string str)
        {
            try
            {
                driver.FindElement(By.XPath(str));
                return true;
            }
            catch (NoSuchElementException)
            {
                return false;
            }
        }

        /// <summary>
        /// Swallows every exception and retries up to four attempts in all, mSpeed * 6 apart. After
        /// the last failure it resets tries and returns without having clicked.
        /// </summary>
        void safetyClick(string str)
        {
            try
            {
                driver.FindElement(By.XPath(str)).Click();
                tries = 4;
            }
            catch
            {
                tries--;
                mDelay(mSpeed * 6);
                if (tries > 0) safetyClick(str);
                else tries = 4;
            }
        }
        /// <summary>
        /// If typing throws, it waits mSpeed * 20 and carries on without retrying, leaving the
        /// field cleared.
        /// </summary>
        void clearSendKeys(string xpath, string val)
        {
            driver.FindElement(By.XPath(xpath)).Clear();
            try
            {
                driver.FindElement(By.XPath(xpath)).SendKeys(val);
            }
            catch
            {
                mDelay(mSpeed * 20);
            }
        }

        /// <summary>
        /// Moving the pointer to the element with Actions scrolls it into view before later
        /// interaction.
        /// </summary>
        void scrollToElement(string xpath)
        {
            IWebElement elementLocator = driver.FindElement(By.XPath(xpath));
            Actions builder = new Actions(driver);
            builder.MoveToElement(elementLocator);
            builder.Perform();
        }

    }
}
