using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ZipDownloaderTests
{
	const string url = "http://127.0.0.1/pack.zip";
	string folder = Directory.CreateTempSubdirectory().FullName;
	byte[] zip;
	TcpListener listener = new TcpListener(IPAddress.Loopback, 80);

	/// <summary>
	/// A zip holding a file, a folder entry and a file in that folder.
	/// </summary>
	public ZipDownloaderTests()
	{
		Application.persistentDataPath = folder;
		MemoryStream stream = new MemoryStream();
		using(ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
		{
			archive.CreateEntry("levels/");
			using(StreamWriter writer = new StreamWriter(archive.CreateEntry("readme.txt").Open()))
			{
				writer.Write("hello");
			}
			using(StreamWriter writer = new StreamWriter(archive.CreateEntry("levels/level1.dat").Open()))
			{
				writer.Write(new string('1', 100000));
			}
		}
		zip = stream.ToArray();
	}

	/// <summary>
	/// Answers one request on port 80 with the status line and headers given, or else the zip's, and
	/// its first bytes, and the rest once release ends.
	/// </summary>
	async Task Serve(int first, Task release, string head = null)
	{
		using(TcpClient client = await listener.AcceptTcpClientAsync())
		{
			NetworkStream stream = client.GetStream();
			StreamReader request = new StreamReader(stream);
			while(!string.IsNullOrEmpty(await request.ReadLineAsync()))
			{
			}
			byte[] headers = Encoding.ASCII.GetBytes((head ?? "HTTP/1.1 200 OK\r\nContent-Length: " + zip.Length) + "\r\nConnection: close\r\n\r\n");
			await stream.WriteAsync(headers, 0, headers.Length);
			await stream.WriteAsync(zip, 0, first);
			await release;
			await stream.WriteAsync(zip, first, zip.Length - first);
		}
	}

	[Fact]
	public async Task DownloadAndProcessZip_UnpacksEveryFileFlatAndRemovesTheDownload()
	{
		listener.Start();
		try
		{
			// The body comes only once the download has started, as the game goes on meanwhile.
			TaskCompletionSource release = new TaskCompletionSource();
			Task server = Serve(0, release.Task);
			ZipDownloader downloader = new GameObject("Zip").AddComponent<ZipDownloader>();
			downloader.StartCoroutine(downloader.DownloadAndProcessZip(url, folder + "/out"));
			release.SetResult();
			Host.RunFrames();
			await server;

			Assert.True(downloader.successfulDownload);
			Assert.Equal(1f, downloader.percentComplete);
			Assert.Equal("hello", File.ReadAllText(folder + "/out/readme.txt"));
			Assert.Equal(new string('1', 100000), File.ReadAllText(folder + "/out/level1.dat"));
			Assert.Equal(2, Directory.GetFileSystemEntries(folder + "/out").Length);
			Assert.False(File.Exists(folder + "/download.zip"));

			// The same component downloads again.
			Directory.Delete(folder + "/out", true);
			server = Serve(zip.Length, Task.CompletedTask);
			downloader.StartCoroutine(downloader.DownloadAndProcessZip(url, folder + "/out"));
			Host.RunFrames();
			await server;
			Assert.True(downloader.successfulDownload);
			Assert.Equal("hello", File.ReadAllText(folder + "/out/readme.txt"));
		}
		finally
		{
			listener.Stop();
		}
	}

	[Theory]
	[InlineData("404 Not Found", true)]
	[InlineData("200 OK", false)]
	public void DownloadAndProcessZip_FailsOnAnErrorAnswerOrOneWithoutItsLength(string status, bool withLength)
	{
		listener.Start();
		try
		{
			// The download hangs up on such an answer, while the body may still be on its way.
			_ = Serve(zip.Length, Task.CompletedTask, "HTTP/1.1 " + status + (withLength ? "\r\nContent-Length: " + zip.Length : string.Empty));
			ZipDownloader downloader = new GameObject("Zip").AddComponent<ZipDownloader>();
			Assert.Equal(string.Empty, Host.Logged(() =>
			{
				downloader.StartCoroutine(downloader.DownloadAndProcessZip(url, folder + "/out"));
				Host.RunFrames();
			}));

			Assert.False(downloader.successfulDownload);
			Assert.False(Directory.Exists(folder + "/out"));
			Assert.False(File.Exists(folder + "/download.zip"));
		}
		finally
		{
			listener.Stop();
		}
	}

	[Fact]
	public void OnApplicationPause_StopsTheDownloadWhileTheBodyIsComing()
	{
		listener.Start();
		TaskCompletionSource release = new TaskCompletionSource();
		try
		{
			_ = Serve(zip.Length / 2, release.Task);
			GameObject downloads = new GameObject("Zip");
			ZipDownloader downloader = downloads.AddComponent<ZipDownloader>();
			downloader.StartCoroutine(downloader.DownloadAndProcessZip(url, folder + "/out"));
			downloads.SendMessage("OnApplicationPause", true);
			// The rest is sent at once, so only the pause keeps the zip from being unpacked.
			release.SetResult();
			Host.RunFrames();

			Assert.False(downloader.successfulDownload);
			Assert.False(Directory.Exists(folder + "/out"));
			Assert.False(File.Exists(folder + "/download.zip"));
		}
		finally
		{
			listener.Stop();
		}
	}
}
