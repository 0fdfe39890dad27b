/*
 * Describes a UI element to find in a Windows application. It holds app and window identity,
 * element attributes such as name, class name and control type, an element index starting at 0, an
 * optional root config, and an x_path list of nested WindowsConfig steps.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZALLATRA
{
    public class WindowsConfig
    {
        public string app_path { get; set; }

        public string root_win_par { get; set; } = "";
        public string app_id { get; set; }
        public string a_id { get; set; }
        public string program_name { get; set; }
        public bool is_multi_root_win { get; set; }

        [MaskKey]
        public string name { get; set; }

        public string fw_id { get; set; }
        public string loc_ctrl_type { get; set; }
        public string c_name { get; set; } = "";
      
        /// <summary>
        /// Nullable bool that defaults to false, so an explicit JSON null sets it to null rather
        /// than false.
        /// </summary>
        public bool? is_multi_line { get; set; } = false;

        public int ele_idx { get; set; } = 0;

        public WindowsConfig root_config { get; set; }

        public List<WindowsConfig> x_path { get; set; }

        /// <summary>
        /// Copies only the identifying fields into a new UIElementDetails. root_win_par,
        /// is_multi_root_win, is_multi_line, ele_idx, root_config and x_path are not carried over,
        /// so callers that need them must read this config directly.
        /// </summary>
        public UIElementDetails GetUIElementDetails()
        {

            return new UIElementDetails()
            {
                a_id = a_id,
                c_name = c_name,
                loc_ctrl_type = loc_ctrl_type,
                name = name,
                program_name = program_name,
                fw_id = fw_id,
                app_path = app_path,
                app_id = app_id
            };
        }

    }
}
