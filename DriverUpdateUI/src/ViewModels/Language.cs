/*
 * Holds a language's name and native name, shown as "Name - NativeName".
 */
namespace DriverUpdateUI.ViewModels
{
    public class Language
    {
        public string Name { get; set; }
        public string NativeName { get; set; }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Name, NativeName);
        }
    }




}
