using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZALLATRA
{

    /// <summary>
    /// Shared per-task settings; delay values stay strings as received and are not parsed here.
    /// </summary>
    public class CommonUserData
    {
        private const string yes = "yes";
        private const string no = "no";
        public string d_after { get; set; }
        public string d_before { get; set; }
        /// <summary>
        /// This field decides if the delay occurred while recording remains the same during rendering
        /// </summary>
        public string wait_for_el { get; set; }
        /// <summary>
        /// This field decides if the output should be sent to the server (per task)
        /// </summary>
        public string send_op {get;set;}
        
        /// <summary>
        /// Always use this variable to find if the send_op is true or false
        /// </summary>
        public bool sendOutput 
        {
            // Only the exact string "no" turns output off; null, empty, "false" or any other value
            // still sends output.
            get
            {
                return send_op != no;
            }
        
        }

    }


    /// <summary>
    /// Fields marked MaskKey are meant to be hidden when logged; set_text_value is also written
    /// through StringifyJSONInputValues.
    /// </summary>
    public class UserData :IOutputUserData// IOutputUserData is used here because we need to send the output data of OpenApp to the server (cloud)
    {
        public string app_name { get; set; }
        public string non_empty_field_behaviour { get; set; }
        public string click_type { get; set; }
        public string m_button { get; set; }
        public string selected_idx { get; set; }
        public string select_action { get; set; }
        public string cbox_action { get; set; }
        [MaskKey]
        public string selected_item { get; set; }
        public string is_checked { get; set;}
        public Dictionary<string,object> key_modifiers { get; set; }
        public string key { get; set; }
        [MaskKey]
        public string f_path { get; set; }
        [MaskKey]
        public string f_name { get; set; }
        [MaskKey]
        [JsonConverter(typeof(StringifyJSONInputValues))]
        public string set_text_value { get; set; }
        [MaskKey]
        public string process_id { get; set; }
        public string element_exists { get; set; }
        public string get_text_value { get; set; }
        public string delay_bet { get; set; }
        /// <summary>
        /// A bool unlike the string flags around it, so a missing value deserializes to false.
        /// </summary>
        public bool click_b_type { get; set; }
        public string check_app { get; set; }
        public string text {  get; set; }
        public string f_exists { get; set; }
        public string selected_radio_button { get; set; }
        public string args {  get; set; }
        public string gen_key { get; set; }
        public bool is_child_app { get; set; }
        public string repeat { get; set; }
    }



}
