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
	/// Answers one request on port 80 with the zip's headers and its first bytes, and the rest once
	/// release ends.
	/// </summary>
	async Task Serve(int first, Task release)
	{
		using(TcpClient client = await listener.AcceptTcpClientAsync())
		{
			NetworkStream stream = client.GetStream();
			StreamReader request = new StreamReader(stream);
			while(!string.IsNullOrEmpty(await request.ReadLineAsync()))
			{
			}
			byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + zip.Length + "\r\nConnection: close\r\n\r\n");
			await stream.WriteAsync(head, 0, head.Length);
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
			Task server = Serve(zip.Length, Task.CompletedTask);
			ZipDownloader downloader = new GameObject("Zip").AddComponent<ZipDownloader>();
			downloader.StartCoroutine(downloader.DownloadAndProcessZip(url, folder + "/out"));
			Host.RunFrames();
			await server;

			Assert.True(downloader.successfulDownload);
			Assert.Equal(1f, downloader.percentComplete);
			Assert.Equal("hello", File.ReadAllText(folder + "/out/readme.txt"));
			Assert.Equal(new string('1', 100000), File.ReadAllText(folder + "/out/level1.dat"));
			Assert.Equal(2, Directory.GetFileSystemEntries(folder + "/out").Length);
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
