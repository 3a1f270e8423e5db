// Plain stand-in for HomeSeer HS3's page builder (clsPageBuilder, clsJQuery), not HomeSeer's library: plain HTML controls that post back "id=value" to their page.
using System.Collections.Generic;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace Scheduler
{
    public class clsJQuery
    {
        internal static string Post(string pageName, string id, string valueScript)
        {
            return HttpUtility.HtmlAttributeEncode($"hsPost('{pageName}','{id}',{valueScript})");
        }

        public class Tab
        {
            public string tabTitle;
            public string tabContent;
            public string tabDIVID;
        }

        public class jqTabs
        {
            private readonly string m_id;
            private readonly string m_pageName;
            public bool postOnTabClick;
            public string defaultTab;
            public List<Tab> tabs = new List<Tab>();

            public jqTabs(string id, string pageName)
            {
                m_id = id;
                m_pageName = pageName;
            }

            public string Build()
            {
                var sb = new StringBuilder($"<div id='{m_id}'><div class='tabbar'>");
                foreach (var tab in tabs)
                {
                    string post = postOnTabClick ? Post(m_pageName, m_id, $"'{tab.tabDIVID}'") : "";
                    sb.Append($"<button type='button' onclick=\"hsTab('{m_id}','{tab.tabDIVID}');{post}\">{HttpUtility.HtmlEncode(tab.tabTitle)}</button>");
                }
                sb.Append("</div>");
                foreach (var tab in tabs)
                {
                    string display = tab.tabDIVID == defaultTab ? "block" : "none";
                    sb.Append($"<div id='{tab.tabDIVID}' class='{m_id}_tab' style='display:{display}'>{tab.tabContent}</div>");
                }
                return sb.Append("</div>").ToString();
            }
        }

        public class jqCheckBox
        {
            private readonly string m_id;
            private readonly string m_label;
            private readonly string m_pageName;
            public bool @checked;
            public bool enabled = true;

            /// <summary>
            /// autoPostBack and submitForm are ignored, so every change posts checked or unchecked,
            /// unlike HomeSeer's checkbox, which posts back only when autoPostBack is set.
            /// </summary>
            public jqCheckBox(string id, string label, string pageName, bool autoPostBack, bool submitForm)
            {
                m_id = id;
                m_label = label;
                m_pageName = pageName;
            }

            public string Build()
            {
                string post = Post(m_pageName, m_id, "this.checked?'checked':'unchecked'");
                return $"<input type='checkbox' id='{m_id}' name='{m_id}'{(@checked ? " checked" : "")}{(enabled ? "" : " disabled")} onchange=\"{post}\">"
                    + (string.IsNullOrEmpty(m_label) ? "" : $"<label for='{m_id}'>{HttpUtility.HtmlEncode(m_label)}</label>");
            }
        }

        public class jqTextBox
        {
            private readonly string m_type;
            private readonly string m_text;
            private readonly string m_pageName;
            private readonly int m_size;
            public string id;
            public bool visible = true;
            public string dialogCaption;

            public jqTextBox(string id, string type, string defaultText, string pageName, int size, bool submitForm)
            {
                this.id = id;
                m_type = type;
                m_text = defaultText;
                m_pageName = pageName;
                m_size = size;
            }

            public string Build()
            {
                string input = $"<input type='{m_type}' id='{id}' name='{id}' size='{m_size}' value='{HttpUtility.HtmlAttributeEncode(m_text ?? "")}'";
                if (visible)
                {
                    return input + $" onchange=\"{Post(m_pageName, id, "this.value")}\">";
                }
                string ok = Post(m_pageName, id, $"document.getElementById('{id}').value");
                return $"<div id='{id}dialog' class='dialog' style='display:none'>{HttpUtility.HtmlEncode(dialogCaption)} {input}>"
                    + $"<button type='button' onclick=\"this.parentNode.style.display='none';{ok}\">OK</button></div>";
            }
        }

        public class jqButton
        {
            private readonly string m_id;
            private readonly string m_label;
            private readonly string m_pageName;
            /// <summary>
            /// imagePathNormal is never read here, so the button shows its label as text where
            /// HomeSeer's jqButton shows the image.
            /// </summary>
            public string imagePathNormal;
            public string toolTip;
            public string functionToCallOnClick;

            public jqButton(string id, string label, string pageName, bool submitForm)
            {
                m_id = id;
                m_label = label;
                m_pageName = pageName;
            }

            public string Build()
            {
                // HomeSeer's pages carry jQuery for functionToCallOnClick; this page has none, so it is tried and skipped
                string before = string.IsNullOrEmpty(functionToCallOnClick) ? "" : HttpUtility.HtmlAttributeEncode($"try{{{functionToCallOnClick}}}catch(e){{}}");
                return $"<button type='button' id='{m_id}' title='{HttpUtility.HtmlAttributeEncode(toolTip ?? "")}' onclick=\"{before}{Post(m_pageName, m_id, $"'{m_label}'")}\">{HttpUtility.HtmlEncode(m_label)}</button>";
            }
        }

        public class jqDropList
        {
            private readonly string m_id;
            private readonly string m_pageName;
            private readonly StringBuilder m_items = new StringBuilder();
            private string m_style = "";
            public bool enabled = true;

            public jqDropList(string id, string pageName, bool submitForm)
            {
                m_id = id;
                m_pageName = pageName;
            }

            public void AddItem(string name, string value, bool selected)
            {
                m_items.Append($"<option value='{HttpUtility.HtmlAttributeEncode(value)}'{(selected ? " selected" : "")}>{HttpUtility.HtmlEncode(name)}</option>");
            }

            public void AddStyle(string style)
            {
                m_style += style;
            }

            public string Build()
            {
                return $"<select id='{m_id}' name='{m_id}' style='{m_style}'{(enabled ? "" : " disabled")} onchange=\"{Post(m_pageName, m_id, "this.value")}\">{m_items}</select>";
            }
        }

        public class jqSlidingTab
        {
            public class TabName
            {
                public string Selected;
                public string Unselected;
            }

            public class SlidingTab
            {
                internal readonly StringBuilder m_content = new StringBuilder();
                public string name;
                public TabName tabName = new TabName();

                public void AddContent(string content)
                {
                    m_content.Append(content);
                }
            }

            private readonly string m_id;
            private readonly string m_pageName;
            public SlidingTab tab = new SlidingTab();

            public jqSlidingTab(string id, string pageName, bool submitForm)
            {
                m_id = id;
                m_pageName = pageName;
            }

            public string Build()
            {
                return $"<details id='{m_id}' ontoggle=\"if(this.open){{{Post(m_pageName, tab.name, "'open'")}}}\"><summary>{HttpUtility.HtmlEncode(tab.tabName.Unselected)}</summary>{tab.m_content}</details>";
            }
        }
    }
}

namespace Scheduler.PageBuilderAndMenu
{
    public class clsPageBuilder
    {
        public class Updates : Dictionary<string, string>
        {
            /// <summary>
            /// Replaces the value for a key already present instead of throwing as Dictionary.Add
            /// does; this applies only when called through the Updates type.
            /// </summary>
            public new void Add(string key, string value)
            {
                this[key] = value;
            }
        }

        private const string SCRIPT = @"<script>
function hsTab(tabs, id) {
  document.querySelectorAll('.' + tabs + '_tab').forEach(function (d) { d.style.display = d.id == id ? 'block' : 'none'; });
}
function hsPost(page, id, value) {
  fetch('/' + page, { method: 'POST', headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
    body: encodeURIComponent(id) + '=' + encodeURIComponent(value) })
  .then(function (r) { return r.json(); })
  .then(function (a) {
    Object.keys(a.divs).forEach(function (k) { var e = document.getElementById(k); if (e) e.innerHTML = a.divs[k]; });
    a.commands.forEach(function (c) { var e = document.getElementById(c[1]); if (c[0] == 'opendialog' && e) e.style.display = 'block'; });
  });
}
</script>";

        private readonly StringBuilder m_page = new StringBuilder();
        public bool suppressDefaultFooter;
        public Updates divToUpdate = new Updates();
        public PageCommands pageCommands = new PageCommands();

        public class PageCommands : List<string[]>
        {
            public void Add(string command, string argument)
            {
                Add(new[] { command, argument });
            }
        }

        public clsPageBuilder(string pageName)
        {
            PageName = pageName;
        }

        public string PageName { get; }

        public void reset()
        {
            m_page.Clear();
            divToUpdate.Clear();
            pageCommands.Clear();
        }

        public void AddHeader(string html)
        {
            m_page.Append(html);
        }

        public void AddBody(string html)
        {
            // Each call also appends this stub's own script, which HomeSeer's AddBody does not;
            // the hsTab and hsPost calls in the built controls need it on the page.
            m_page.Append(html).Append(SCRIPT);
        }

        public void AddFooter(string html)
        {
            m_page.Append(html);
        }

        public string BuildPage()
        {
            return m_page.ToString();
        }

        public string DivStart(string id, string style)
        {
            return $"<div id='{id}' style='{style}'>";
        }

        public string DivEnd()
        {
            return "</div>";
        }

        public virtual string postBackProc(string page, string data, string user, int userRights)
        {
            string answer = JsonConvert.SerializeObject(new { divs = divToUpdate, commands = pageCommands });
            divToUpdate.Clear();
            pageCommands.Clear();
            return answer;
        }
    }
}
