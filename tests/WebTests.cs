using System.Diagnostics;
using System.IO;
using Xunit;
using static Tests.TaskTests;

namespace Tests
{
    /// <summary>
    /// The web steps on Debian's chromium (headless), each sent by the server stand-in to a
    /// registered agent and run on pages written here. A web output is about 1 KB and the stand-in
    /// logs 2000 bytes of a frame: each RUN reads at most one output.
    /// </summary>
    public class WebTests
    {
        /// <summary>A page in the sandbox; its file:// URL.</summary>
        static string Page(AgentServer a, string name, string body)
        {
            File.WriteAllText(a.S.P(name), "<!DOCTYPE html><html><body>" + body + "</body></html>");
            return "file://" + a.S.P(name);
        }

        /// <summary>A web step on a hidden chrome, going on after an error; its output variable is kept only when read.</summary>
        static string Web(int id, int last, string type, string data, bool read = false, string url = null)
        {
            string step = Step(id, last, type, "'web_user_data':{" + (data.Contains("'browser'") ? "" : "'browser':'chrome',") + (data.Contains("'url_type'") ? "" : "'url_type':'samewin',")
                + "'show_instance':'hidden'" + (data == "" ? "" : "," + data) + "}"
                + (url != null ? ",'web_config':{'base_url':'" + url + "'}" : ""), true);
            return read ? step : step.Replace("\"outputVariableName\":\"o" + id + "\"", "\"outputVariableName\":null");
        }

        /// <summary>Locator types: 0 CSS, 1 XPath, 2 id, 3 name, 4 shadow DOM.</summary>
        static string Loc(string type, string value) => "'locators_list':[{'locator_type':'" + type + "','locator':'" + value + "'}]";

        static string Reply(AgentServer a, long session, params string[] steps)
        {
            a.Send(RunMessage(session, steps));
            return Frame(a, 90, "\"session_id\":" + session, "\"is_completed\":true");
        }

        /// <summary>The names of the running processes with the sandbox HOME.</summary>
        static string Processes(AgentServer a) => AgentServer.Run(new ProcessStartInfo("sh", "-c \"for e in $(grep -lsxzF 'HOME=" + a.S.P("home")
            + "' /proc/[0-9]*/environ); do cat ${e%environ}comm; done\""));

        [Fact]
        public void OpenUrlInSameWindowNewTabAndNewWindow()
        {
            using (var a = new AgentServer())
            {
                // The history of a tab counts the pages opened there; the browser's first tab starts with data:, a new
                // tab or window with about:blank.
                string url = Page(a, "p.html", "<p id='n'></p><script>n.textContent = 'visit ' + history.length</script>");
                a.Register("bot");
                string visit = Loc("2", "n");
                // (An address opened again in its own tab replaces its entry.)
                string reply = Reply(a, 1, Web(1, 4, "openURL", "", false, url + "?1"), Web(2, 4, "openURL", "", false, url + "?2"), Web(3, 4, "openURL", "", false, url), Web(4, 4, "webGetText", visit, true));
                Assert.Contains("\"get_text_value\":\"visit 4\"", Result(reply, 4));
                reply = Reply(a, 2, Web(1, 2, "openURL", "'url_type':'newtab'", false, url), Web(2, 2, "webGetText", visit, true));
                Assert.Contains("\"status\":true", Result(reply, 1));
                Assert.Contains("\"get_text_value\":\"visit 2\"", Result(reply, 2));
                reply = Reply(a, 3, Web(1, 2, "openURL", "'url_type':'newwindow','browser':'default'", false, url), Web(2, 2, "webGetText", visit, true));
                Assert.Contains("\"status\":true", Result(reply, 1));
                Assert.Contains("\"get_text_value\":\"visit 2\"", Result(reply, 2));
            }
        }

        [Fact]
        public void SetTextThenTypeIntoAppendsWithKeys()
        {
            using (var a = new AgentServer())
            {
                string url = Page(a, "t.html", "<input id='t' name='t' onkeydown=\"if (event.key == 'Enter') this.value += '!'\">");
                a.Register("bot");
                string reply = Reply(a, 1, Web(1, 4, "openURL", "", false, url),
                    Web(2, 4, "webSetText", Loc("2", "t") + ",'set_text_value':'abc','non_empty_field_behaviour':'0'"),
                    Web(3, 4, "webTypeInto", Loc("1", "/html/body/input") + ",'set_text_value':'def[Enter]','non_empty_field_behaviour':'1','delay_bet':'10'"),
                    Web(4, 4, "webGetText", Loc("3", "t"), true));
                Assert.Contains("\"status\":true", Result(reply, 2));
                Assert.Contains("\"status\":true", Result(reply, 3));
                Assert.Contains("\"get_text_value\":\"abcdef!\"", Result(reply, 4));
            }
        }

        [Fact]
        public void ClickCheckboxRadioSelectAndHover()
        {
            using (var a = new AgentServer())
            {
                string url = Page(a, "c.html", "<p id='log'></p><script>function log(s) { document.getElementById('log').textContent += s + ' ' }</script>"
                    + "<button id='b' onclick=\"log('click')\">Go</button><input type='checkbox' id='c' onchange=\"log('check')\">"
                    + "<input type='radio' name='r' value='1' checked><input type='radio' name='r' value='2' id='r2' onchange=\"log('radio')\">"
                    + "<select id='s' onchange=\"log('select:' + this.value)\"><option value='apple'>Apple</option><option value='pear'>Pear</option></select>"
                    + "<div id='h' onmouseover=\"log('hover')\">Hover here</div>");
                a.Register("bot");
                string reply = Reply(a, 1, Web(1, 7, "openURL", "", false, url),
                    Web(2, 7, "webClick", Loc("0", "#b") + ",'click_type':'single'"),
                    Web(3, 7, "webSetCheckbox", Loc("0", "#c") + ",'cbox_action':'check'"),
                    Web(4, 7, "webSetRadioButton", Loc("0", "#r2")),
                    Web(5, 7, "webSelectItem", Loc("0", "#s") + ",'select_action':'value','selected_item':'pear'"),
                    Web(6, 7, "hover", Loc("0", "#h")),
                    Web(7, 7, "webGetText", Loc("2", "log"), true));
                Assert.Contains("\"get_text_value\":\"click check radio select:pear hover\"", Result(reply, 7));
            }
        }

        [Fact]
        public void HotKeysWithModifierAndRepeatThenScrollByPixelsAndToElement()
        {
            using (var a = new AgentServer())
            {
                // Each key down and each new scroll position is logged.
                string url = Page(a, "k.html", "<p id='log' style='position:fixed;top:0'></p><input id='i' style='margin-top:40px' onkeydown=\"log.textContent += event.key + ' '\">"
                    + "<div id='far' style='position:absolute;top:3000px;height:2000px'>far</div>"
                    + "<script>onscroll = () => { if (!log.textContent.endsWith(scrollY + ' ')) log.textContent += scrollY + ' ' }</script>");
                a.Register("bot");
                string reply = Reply(a, 1, Web(1, 6, "openURL", "", false, url),
                    Web(2, 6, "webSendHotKeys", Loc("0", "#i") + ",'key':'Enter','key_modifiers':{}"),
                    Web(3, 6, "webSendHotKeys", Loc("0", "#i") + ",'key':'a','key_modifiers':{'ctrl':true,'alt':false},'repeat':'2'"),
                    Web(4, 6, "webScroll", "'scroll_type':'pixel','scroll_dir':'vertl','pixels':'400'"),
                    Web(5, 6, "webScroll", Loc("0", "#far") + ",'scroll_type':'locator'"),
                    Web(6, 6, "webGetText", Loc("0", "#log"), true));
                Assert.Contains("\"get_text_value\":\"Enter Control a Control a 400 3000\"", Result(reply, 6));
            }
        }

        [Fact]
        public void ReadTextInShadowDomCheckboxStateAndElementExists()
        {
            using (var a = new AgentServer())
            {
                string url = Page(a, "r.html", "<input type='checkbox' id='c' checked><input name='q' value='Hello web'><div></div>"
                    + "<script>document.querySelector('div').attachShadow({ mode: 'open' }).innerHTML = '<span>Shadow text</span>'</script>");
                a.Register("bot");
                // A shadow DOM locator shaped as an XPath walks into the shadow root.
                string reply = Reply(a, 1, Web(1, 2, "openURL", "", false, url), Web(2, 2, "webGetText", Loc("4", "/html/body/div/span"), true));
                Assert.Contains("\"get_text_value\":\"Shadow text\"", Result(reply, 2));
                reply = Reply(a, 2, Web(1, 1, "webGetCheckboxState", Loc("1", "//input[1]"), true));
                Assert.Contains("\"is_checked\":\"True\"", Result(reply, 1));
                reply = Reply(a, 3, Web(1, 1, "webCheckExists", Loc("3", "q") + ",'check_web':'text','text':'web'", true));
                Assert.Contains("\"element_exists\":\"True\"", Result(reply, 1));
            }
        }

        [Fact]
        public void ExtractTableOverNextPageAndGetElementSelector()
        {
            using (var a = new AgentServer())
            {
                // Next shows page 2, and then page 2 again: the repeated page ends the extraction.
                string url = Page(a, "x.html", "<table><thead><tr><th>Name</th><th>Qty</th></tr></thead><tbody id='tb'><tr><td>apple</td><td>3</td></tr></tbody></table>"
                    + "<button id='next' onclick=\"tb.innerHTML = '<tr><td>pear</td><td>5</td></tr>'\">Next</button><p>Footer</p>");
                a.Register("bot");
                string reply = Reply(a, 1, Web(1, 2, "openURL", "", false, url),
                    Web(2, 2, "webExtractTabularData", "'col_to':'all','locators':{'table':[{'locator_type':'0','locator':'table'}],'nextButton':[{'locator_type':'0','locator':'#next'}]}", true));
                Assert.Contains("\"table_data\":[{\"Name\":\"apple\",\"Qty\":\"3\"},{\"Name\":\"pear\",\"Qty\":\"5\"}]", Result(reply, 2));
                reply = Reply(a, 2, Web(1, 1, "webGetElementSelector", "'web_get_element':{'search_type':0,'search_txt':'Footer'}", true));
                Assert.Contains("\"selectors_list\":[{\"full_xpath\":\"/html[1]/body[1]/p[1]\"}]", Result(reply, 1));
                // Page 2 shows a second after the click, and the footer row is no data.
                string later = Page(a, "y.html", "<table><thead><tr><th>Name</th><th>Qty</th></tr></thead><tbody id='tb'><tr><td>apple</td><td>3</td></tr></tbody>"
                    + "<tfoot><tr><td>Total</td><td>8</td></tr></tfoot></table><button id='next' onclick=\"setTimeout(function () { tb.innerHTML = '<tr><td>pear</td><td>5</td></tr>'; }, 1000)\">Next</button>");
                reply = Reply(a, 3, Web(1, 2, "openURL", "", false, later),
                    Web(2, 2, "webExtractTabularData", "'col_to':'all','locators':{'table':[{'locator_type':'0','locator':'table'}],'nextButton':[{'locator_type':'0','locator':'#next'}]}", true));
                Assert.Contains("\"table_data\":[{\"Name\":\"apple\",\"Qty\":\"3\"},{\"Name\":\"pear\",\"Qty\":\"5\"}]", Result(reply, 2));
                // A header that repeats an earlier one's text is named by its position.
                string twice = Page(a, "z.html", "<table><tr><th>Name</th><th>Qty</th><th>Qty</th></tr><tr><td>fig</td><td>1</td><td>2</td></tr></table>");
                reply = Reply(a, 4, Web(1, 2, "openURL", "", false, twice),
                    Web(2, 2, "webExtractTabularData", "'col_to':'all','locators':{'table':[{'locator_type':'0','locator':'table'}]}", true));
                Assert.Contains("\"table_data\":[{\"Name\":\"fig\",\"Qty\":\"1\",\"Column 3\":\"2\"}]", Result(reply, 2));
            }
        }

        [Fact]
        public void BackForwardRefreshAndSwitchToTabAndFrame()
        {
            using (var a = new AgentServer())
            {
                // Each page tells how it was last shown.
                string script = "<p id='log'></p><script>onpageshow = e => log.textContent = document.title + ' ' + (e.persisted ? 'back_forward' : performance.getEntriesByType('navigation')[0].type)</script>";
                string first = Page(a, "a.html", "<title>a</title>" + script), second = Page(a, "b.html", "<title>b</title>" + script + "<iframe srcdoc=\"<p id='in'>Inner</p>\"></iframe>");
                a.Register("bot");
                string reply = Reply(a, 1, Web(1, 4, "openURL", "", false, first), Web(2, 4, "openURL", "", false, second), Web(3, 4, "goBack", ""), Web(4, 4, "webGetText", Loc("2", "log"), true));
                Assert.Contains("\"get_text_value\":\"a back_forward\"", Result(reply, 4));
                reply = Reply(a, 2, Web(1, 3, "goForward", ""), Web(2, 3, "refresh", ""), Web(3, 3, "webGetText", Loc("2", "log"), true));
                Assert.Contains("\"get_text_value\":\"b reload\"", Result(reply, 3));
                // A new tab with the first page, then back to tab 1 and into its frame.
                reply = Reply(a, 3, Web(1, 4, "openURL", "'url_type':'newtab'", false, first), Web(2, 4, "webSwitchTo", "'switch_type':'tab','tab_idx':'1'"),
                    Web(3, 4, "webSwitchTo", Loc("0", "iframe") + ",'switch_type':'iframe','ifrm_select_type':'locator'"), Web(4, 4, "webGetText", Loc("2", "in"), true));
                Assert.Contains("\"get_text_value\":\"Inner\"", Result(reply, 4));
            }
        }

        [Fact]
        public void CloseBrowserAndQuitAtExit()
        {
            using (var a = new AgentServer())
            {
                string url = Page(a, "e.html", "<p>Bye</p>");
                a.Register("bot");
                Reply(a, 1, Web(1, 1, "openURL", "", false, url));
                Assert.Contains("chromedriver", Processes(a));
                Assert.Contains("\"status\":true", Result(Reply(a, 2, Web(1, 1, "closeBrowser", "")), 1));
                AgentServer.Wait(() => Processes(a).Contains("chrom") ? "" : "gone", "gone", 1, 10);
                // The browser opened again is quit when the agent exits from its tray menu.
                Reply(a, 3, Web(1, 1, "openURL", "", false, url));
                Assert.Contains("chromium", Processes(a));
                a.Tray(-1);
                Assert.True(a.Agent.WaitForExit(30000));
                AgentServer.Wait(() => Processes(a).Contains("chrom") ? "" : "gone", "gone", 1, 10);
            }
        }

        [Fact]
        public void MissingElementOptionBrowserAndBadUrlGiveTheirCodes()
        {
            using (var a = new AgentServer())
            {
                string url = Page(a, "m.html", "<select id='s'><option value='apple'>Apple</option></select>");
                a.Register("bot");
                string reply = Reply(a, 1, Web(1, 5, "openURL", "", false, url),
                    Web(2, 5, "webGetText", Loc("2", "nope")),
                    Web(3, 5, "webSelectItem", Loc("2", "s") + ",'select_action':'value','selected_item':'kiwi'"),
                    Web(4, 5, "openURL", "", false, "not a url"),
                    Web(5, 5, "openURL", "'browser':'firefox'", false, url));
                Assert.Contains("\"error_code\":1003", Result(reply, 2));
                Assert.Contains("\"error_code\":1014", Result(reply, 3));
                Assert.Contains("\"error_code\":1204", Result(reply, 4));
                Assert.Contains("\"error_code\":1200", Result(reply, 5));
            }
        }
    }
}
