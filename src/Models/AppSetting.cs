using System.ComponentModel.DataAnnotations;

namespace BoruSatisProgrami.Models
{
    /// <summary>
    /// One stored setting (or the licence key) as text, read back by SettingsService and
    /// LicenseService.
    /// </summary>
    public class AppSetting
    {
        [Key]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
