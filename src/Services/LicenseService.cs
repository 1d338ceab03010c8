using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BoruSatisProgrami.Data;
using Microsoft.EntityFrameworkCore;

namespace BoruSatisProgrami.Services
{
    /// <summary>
    /// The licence is valid with a stored key that validates for this computer, or while the trial
    /// lasts. The trial is a fixed number of product registrations, counted from every product row
    /// in the database (deleted ones too), so deleting a product gives no registration back.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        public const int TrialProductLimit = 50;
        private const string LicenseKeySetting = "LicenseKey";
        private static readonly byte[] ProductSecret = Encoding.UTF8.GetBytes("BoruSatisProgrami.Lisans.v1");
        private const string KeyAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        private readonly AppDbContext _context;
        private readonly ILogService _logService;

        public LicenseService(AppDbContext context, ILogService logService)
        {
            _context = context;
            _logService = logService;
        }

        public async Task<bool> IsLicenseValidAsync()
        {
            var licenseKey = await GetLicenseKeyAsync();
            if (!string.IsNullOrEmpty(licenseKey) && await ValidateLicenseKeyAsync(licenseKey))
            {
                return true;
            }

            var (isTrialActive, _) = await GetTrialStatusAsync();
            return isTrialActive;
        }

        /// <summary>
        /// A key is five groups of five characters bound to this computer's hardware ID; it is
        /// refused whenever the ID can't be read.
        /// </summary>
        public Task<bool> ValidateLicenseKeyAsync(string licenseKey)
        {
            try
            {
                var given = Encoding.ASCII.GetBytes((licenseKey ?? string.Empty).Replace("-", "").Trim().ToUpperInvariant());
                var expected = Encoding.ASCII.GetBytes(KeyFor(GetHardwareId()));
                return Task.FromResult(CryptographicOperations.FixedTimeEquals(given, expected));
            }
            catch (Exception ex)
            {
                _logService.LogError($"Lisans anahtarı doğrulanamadı: {ex.Message}");
                return Task.FromResult(false);
            }
        }

        public async Task SaveLicenseKeyAsync(string licenseKey)
        {
            await _context.SaveSettingsAsync((LicenseKeySetting, licenseKey));
            _logService.LogInformation("Lisans anahtarı kaydedildi.");
        }

        public async Task<string> GetLicenseKeyAsync()
        {
            return await _context.GetSettingAsync(LicenseKeySetting);
        }

        public async Task<bool> HasLicenseKeyAsync()
        {
            return !string.IsNullOrEmpty(await GetLicenseKeyAsync());
        }

        /// <summary>
        /// The second value is the number of product registrations left, not days.
        /// </summary>
        public async Task<(bool isTrialActive, int remainingDays)> GetTrialStatusAsync()
        {
            var registered = await _context.Products.CountAsync();
            var remaining = Math.Max(0, TrialProductLimit - registered);
            return (remaining > 0, remaining);
        }

        /// <summary>
        /// This computer's ID from its processor and main board, shown to the user for licensing.
        /// Throws when Windows Management Instrumentation can't give either of them.
        /// </summary>
        public string GetHardwareId()
        {
            var parts = new List<string>();
            foreach (var (wmiClass, property) in new[] { ("Win32_Processor", "ProcessorId"), ("Win32_BaseBoard", "SerialNumber") })
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    parts.Add(item[property]?.ToString()?.Trim());
                }
            }

            if (parts.All(string.IsNullOrEmpty))
            {
                throw new InvalidOperationException("Donanım bilgisi okunamadı.");
            }

            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("|", parts)));
            var hex = Convert.ToHexString(hash, 0, 8);
            return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
        }

        private static string KeyFor(string hardwareId)
        {
            var mac = HMACSHA256.HashData(ProductSecret, Encoding.UTF8.GetBytes(hardwareId));
            return new string(mac.Take(25).Select(b => KeyAlphabet[b % KeyAlphabet.Length]).ToArray());
        }
    }
}
