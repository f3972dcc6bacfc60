using System.Diagnostics;

namespace Zentatec;

/// <summary>
/// Downloads the newer package that App found (AUTO_UPDATE_URL, DOWNLOAD_VERSION) with progress,
/// then opens it with the system's package installer.
/// </summary>
public partial class AutoUpdateChecker : ContentPage
{
    private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

    public AutoUpdateChecker()
    {
        InitializeComponent();
        Loaded += async (s, e) => await DownloadAsync();
    }

    private async Task DownloadAsync()
    {
        string url = StateStorage.GetCurrentState<string>("AUTO_UPDATE_URL");
        string version = StateStorage.GetCurrentState<string>("DOWNLOAD_VERSION");
        string filePath = Path.Combine(FileSystem.CacheDirectory, $"Dalmenix_{version}.msix");
        App._isDownloading = true;
        try
        {
            using HttpClient client = new HttpClient();
            using HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellation.Token);
            response.EnsureSuccessStatusCode();
            long? total = response.Content.Headers.ContentLength;
            using (Stream input = await response.Content.ReadAsStreamAsync(cancellation.Token))
            using (FileStream output = File.Create(filePath))
            {
                byte[] buffer = new byte[81920];
                long received = 0;
                int read;
                while ((read = await input.ReadAsync(buffer, cancellation.Token)) > 0)
                {
                    await output.WriteAsync(buffer.AsMemory(0, read), cancellation.Token);
                    received += read;
                    if (total > 0)
                    {
                        downloadProgress.Progress = (double)received / total.Value;
                        progressLabel.Text = $"{received * 100 / total.Value}%";
                    }
                }
            }
            statusLabel.Text = "Download complete. Opening the installer...";
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }
        catch (OperationCanceledException)
        {
            statusLabel.Text = "Update cancelled.";
        }
        catch (Exception ex)
        {
            statusLabel.Text = "Update failed: " + ex.Message;
        }
        finally
        {
            App._isDownloading = false;
        }
    }

    private async void Cancel_Clicked(object sender, EventArgs e)
    {
        Popupconfirm popupConfirm = new Popupconfirm("Are you sure you want to cancel the ongoing update process ?", "Cancel Update", "Yes, Cancel", "No");
        await Navigation.PushModalAsync(popupConfirm);
        if (await popupConfirm.GetUserResponseAsync())
        {
            cancellation.Cancel();
            // The confirm answers before it closes itself (and its loader): this page leaves once it is on top again.
            while (Navigation.ModalStack.LastOrDefault() != this) await Task.Delay(100);
            await Navigation.PopModalAsync();
        }
    }
}
