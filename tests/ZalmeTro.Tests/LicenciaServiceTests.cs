/*
 * Exercises LicenciaService against files in the test profile folder. Serials that fail validation
 * leave the cache state "✗ No Validada". A trial writes a cache reporting an active trial that
 * ends in 15 days. An edited cache fails its signature. The installation and hardware ids repeat
 * across calls.
 */
using System.Text.Json.Nodes;
using ZalmeTro.Services;

namespace ZalmeTro.Tests;

public class LicenciaServiceTests
{
    private static readonly string CachePath = Path.Combine(TestEnvironment.AppFolder, "license_cache.json");

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts without license_cache.json
    /// or license.json.
    /// </summary>
    public LicenciaServiceTests()
    {
        File.Delete(CachePath);
        File.Delete(Path.Combine(TestEnvironment.AppFolder, "license.json"));
    }

    [Fact]
    public void EmptyAndMadeUpSerialsAreRefused()
    {
        string hw = LicenciaService.GetHardwareId();
        string inst = LicenciaService.LoadOrCreateLicense().InstallationId;

        Assert.False(LicenciaService.ValidarLicencia(hw, inst, ""));
        Assert.False(LicenciaService.ValidarLicencia(hw, inst, "VIT-1234-5678-9ABC"));
        Assert.Equal("✗ No Validada", LicenciaService.GetCachedLicense().Estado);
    }

    [Fact]
    public void TrialWritesASignedCacheThatExpiresIn15Days()
    {
        Assert.True(LicenciaService.IniciarTrial(LicenciaService.GetHardwareId()));

        var cache = LicenciaService.GetCachedLicense();
        Assert.Equal("✓ Trial Activo", cache.Estado);
        // The one-minute window allows for the time between starting the trial and this check.
        Assert.InRange(cache.FechaVencimiento, DateTime.Now.AddDays(15).AddMinutes(-1), DateTime.Now.AddDays(15));
    }

    [Fact]
    public void EditedCacheFailsItsSignature()
    {
        LicenciaService.IniciarTrial(LicenciaService.GetHardwareId());
        var json = JsonNode.Parse(File.ReadAllText(CachePath))!;
        // Only the expiry changes while the stored signature stays as written, so the altered file
        // must read as not validated.
        json["FechaVencimiento"] = DateTime.Now.AddYears(5);
        File.WriteAllText(CachePath, json.ToJsonString());

        Assert.Equal("✗ No Validada", LicenciaService.GetCachedLicense().Estado);
    }

    [Fact]
    public void InstallationAndHardwareIdsStayTheSame()
    {
        string inst = LicenciaService.LoadOrCreateLicense().InstallationId;
        string hw = LicenciaService.GetHardwareId();

        Assert.Matches("^[0-9]{6}$", inst);
        Assert.Equal(inst, LicenciaService.LoadOrCreateLicense().InstallationId);
        Assert.Matches("^[0-9A-F]{16}$", hw);
        Assert.Equal(hw, LicenciaService.GetHardwareId());
    }
}
