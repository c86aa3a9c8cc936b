/*
 * Holds a profile's name parts, gender, locale, link, email and id as strings; the lowercase
 * snake_case names let JSON fields with exactly those names map onto them.
 */
namespace Ecommerce.Models
{
    public class FacebookModel
    {
        public string name { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string gender { get; set; }
        public string locale { get; set; }
        public string link { get; set; }
        public string email { get; set; }
        public string id { get; set; }
    }
}
