/*
 * Tests UpdateService. The download link and the release notes each come from the first non-blank
 * of several JSON fields, and a failed check returns null and writes an error file.
 */
using System.Text.Json;
using ZalmeTro.Services;

namespace ZalmeTro.Tests;

public class UpdateServiceTests
{
    // The same options UpdateService reads the server's answer with.
    private static UpdateInfo Leer(string json) =>
        JsonSerializer.Deserialize<UpdateInfo>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;

    [Fact]
    public void DownloadUrlAndNotesFollowTheirPriorityOrder()
    {
        // Links are tried in the order url, UrlDescarga, download_url, and notes in the order
        // changelog, NotasVersion, release_notes; empty and whitespace-only values are skipped.
        var todos = Leer("""{"url":"u1","UrlDescarga":"u2","download_url":"u3","changelog":"n1","NotasVersion":"n2","release_notes":"n3"}""");
        var sinPrimero = Leer("""{"url":" ","UrlDescarga":"u2","download_url":"u3","changelog":"","NotasVersion":"n2","release_notes":"n3"}""");
        var soloUltimo = Leer("""{"download_url":"u3","release_notes":"n3"}""");
        var vacio = Leer("""{"url":" ","changelog":" "}""");

        Assert.Equal(("u1", "n1"), (todos.ObtenerUrlDescarga(), todos.ObtenerNotas()));
        Assert.Equal(("u2", "n2"), (sinPrimero.ObtenerUrlDescarga(), sinPrimero.ObtenerNotas()));
        Assert.Equal(("u3", "n3"), (soloUltimo.ObtenerUrlDescarga(), soloUltimo.ObtenerNotas()));
        // When every field is blank, both methods still return something: an https link and
        // non-empty notes.
        Assert.StartsWith("https://", vacio.ObtenerUrlDescarga());
        Assert.False(string.IsNullOrWhiteSpace(vacio.ObtenerNotas()));
    }

    [Fact]
    public async Task UnreachableServerGivesNullAndLeavesTheError()
    {
        string log = Path.Combine(TestEnvironment.AppFolder, "update_check_error.txt");
        File.Delete(log);

        // The test depends on the check failing here, expecting null and update_check_error.txt in
        // the profile folder.
        Assert.Null(await UpdateService.VerificarActualizacionAsync());
        Assert.True(File.Exists(log));
    }
}
