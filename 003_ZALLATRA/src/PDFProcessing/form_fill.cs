/*
 * Data shapes for filling PDF form fields by name, with optional read-only marking and a save path
 * and password.
 */
namespace ZALLATRA.PDFProcessing
{
    public class FormFillerUserData
    {
        public FieldUserData[] field_user_data { get; set; }
        public string save_path { get; set; }
        public string save_password { get; set; }
    }

    public class FieldUserData
    {
        public string name { get; set; }
        public string value { get; set; }
        public bool set_ro { get; set; }
    }
}
