/*
 * Collects script files and inline code for a control and registers them later through JavaScript.
 * Registration happens at the page's LoadComplete, or when Compile is called. Each entry is stored
 * as a string with a file_ or code_ prefix. Compile splits each entry at its first underscore to
 * choose how to register it, then empties the queue.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace RENLEREN.Common.WebHelpers
{
    public class ScriptQueue
    {
        private Control _control;

        public bool CompileOnlyOnRender { get; set; }

        public ScriptQueue(Control control, bool compileOnlyOnRender = false)
        {
            _control = control;
            CompileOnlyOnRender = compileOnlyOnRender;
            
            // Subscribing needs _control.Page already set, so the control must be on a page when
            // the queue is built unless compileOnlyOnRender is true.
            if(!CompileOnlyOnRender)
                _control.Page.LoadComplete += new EventHandler(Page_LoadComplete);
        }

        void Page_LoadComplete(object sender, EventArgs e)
        {
            if (!(sender is UserControl))
                Compile();
        }

        /// <summary>
        /// The list is public, so direct additions must carry the file_ or code_ prefix; any prefix
        /// other than file is registered as code.
        /// </summary>
        public List<string> scripts = new List<string>();

        public void AddScriptFile(string scriptUrl)
        {
            scripts.Add("file_" + scriptUrl);
        }

        public void AddScriptCode(string script)
        {
            scripts.Add("code_" + script);
        }

        public void Compile()
        {
            JavaScript js = new JavaScript(_control);

            foreach (string s in scripts)
            {
                string tipo = s.SubstringBeforeFirst("_");
                string conteudo = s.SubstringAfterFirst("_");

                if (tipo == "file")
                {
                    js.RegistraScriptFile(conteudo);
                }
                else
                {
                    js.RegistraScript(conteudo);
                }
            }

            // Clearing keeps a later Compile from registering the same entries again.
            scripts.Clear();
        }
    }
}
