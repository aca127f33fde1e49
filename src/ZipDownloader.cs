/*
 * Downloads a zip over a plain HTTP/1.1 GET on port 80 into download.zip under the persistent data
 * path, then extracts its files into a target folder, reporting progress in percentComplete.
 * DownloadAndProcessZip runs DownloadZip as a nested coroutine and extracts only if
 * successfulDownload was set. Downloading fills 0 to 0.5 of percentComplete and extracting fills
 * 0.5 to 1. Focus loss or pause clears bContinueDownloading, which ends the read loop on the next
 * frame and marks the download failed. The temporary zip is deleted after extraction and on quit.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Text.RegularExpressions;

public class ZipDownloader : MonoBehaviour
{
	/// <summary>
	/// Parsed from the Content-Length header; divides n to give download progress.
	/// </summary>
	uint contentLength;
	/// <summary>
	/// Body bytes received and written so far.
	/// </summary>
	int n = 0;
	int read = 0;
	byte[] buffer;

	NetworkStream networkStream;
	FileStream dlStream;
	Socket client;

	/// <summary>
	/// Download progress from 0 to 1; percentComplete shows half of it while downloading.
	/// </summary>
	float downloadComplete;
	
	public float percentComplete;
	public bool successfulDownload = false;
	
	//always default, is set from DownloadZip method later on
	string host = "www.server.com";
	string uri = "/path/to/file/1920x1080.mp4";

	/// <summary>
	/// Loop flag shared by DownloadZip and the focus and pause callbacks.
	/// </summary>
	bool bContinueDownloading = true;
	bool initRead = true;

	/// <summary>
	/// Progress is scaled to 0.95 while in flight, and the bytes are written in one call once done;
	/// successfulDownload is not set here.
	/// </summary>
	private IEnumerator DownloadZip_NotIphone(string filePath)
	{
		downloadComplete = 0f;
		
		WWW www = new WWW(filePath);
		while(!www.isDone)
		{
			downloadComplete = www.progress * .95f;
			percentComplete = downloadComplete * .5f;
			yield return 0;
		}			
		File.WriteAllBytes(Application.persistentDataPath + "/download.zip", www.bytes);		
		yield return 0;
		
		downloadComplete = 1f;
		
		www.Dispose();
		www = null;
	}
	
	private IEnumerator DownloadZip(string filePath)
	{
		downloadComplete = 0f;
		bContinueDownloading = true;
		n = 0;
		
		// if filePath is in form "http://www.host.example/zip.zip"
		if(filePath[0] == 'h')
		{
			int endOfPrefix = filePath.IndexOf("//") + 2;
			filePath = filePath.Remove(0, endOfPrefix);
			host = filePath.Substring(0, filePath.IndexOf('/'));
			uri = filePath.Remove(0, host.Length);
		}
		
		// "Connection: close" makes the server end the stream after the body.
		string query = "GET " + uri.Replace(" ", "%20") + " HTTP/1.1\r\n" + "Host: " + host + "\r\n" + "User-Agent: undefined\r\n" + "Connection: close\r\n\r\n";
        print(query);
		client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		client.Connect(host, 80);
		networkStream = new NetworkStream(client);
		
		byte[] bytestoSend = Encoding.Default.GetBytes(query);
        networkStream.Write(bytestoSend, 0, bytestoSend.Length);
		
		BinaryReader bReader = new BinaryReader(networkStream, Encoding.Default);
		string response = string.Empty;
		
		string line;
		// Reads header lines up to each '\r', skipping the following '\n'; the empty line that
		// ends the headers ends the loop.
		do
		{
			line = string.Empty;
			char c = '\0';
			while((c=bReader.ReadChar()) != '\r')
			{
				line += c;
			}
			c = bReader.ReadChar(); //Skip \n
			response = response + line + "\r\n";
		}
		while(line.Length > 0);
		
		Debug.Log(response);
		
		// The lookbehind captures the digits after "Content-Length: ". Any other status, or no
		// length, skips the read loop; the file is still created and closed, and
		// successfulDownload stays false.
		Regex reContentLength = new Regex(@"(?<=Content-Length:\s)\d+", RegexOptions.IgnoreCase);
		//Only a 200 answer that gives its length carries the zip
		if(!Regex.IsMatch(response, @"^HTTP/\S+ 200\s") || !uint.TryParse(reContentLength.Match(response).Value, out contentLength))
		{
			bContinueDownloading = false;
		}
			
		if(File.Exists(Application.persistentDataPath + "/download.zip"))
		{
			File.Delete(Application.persistentDataPath + "/download.zip");
		}
		dlStream = new FileStream(Application.persistentDataPath + "/download.zip", FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
		
		buffer = new byte[256 * 1024];
		IAsyncResult res = null;
		DateTime readStart = DateTime.Now;
		
		while(bContinueDownloading)
		{
			try
			{
				//Start a read, then look each frame whether it is back, so that the game does not wait on the network
				if(res == null)
				{
					System.Array.Clear(buffer, 0, buffer.Length);

					// Only one read is outstanding at a time; res is cleared once it completes.
					res = networkStream.BeginRead(buffer, 0, buffer.Length, null, null);
					readStart = DateTime.Now;
				}
				System.Threading.WaitHandle handle = res.AsyncWaitHandle;
				// A zero timeout polls without blocking the frame.
				bool comp = handle.WaitOne(0, false);

				if (comp)
				{
					read = networkStream.EndRead(res);
					res = null;
					// Zero bytes means the server closed the stream; success then depends only on
					// the length check below.
					if (read == 0)
					{
						bContinueDownloading = false;
					}
					n += read;
					dlStream.Write(buffer, 0, read);
				}
				else if((DateTime.Now - readStart).TotalMilliseconds > 10000)
				{
					Debug.Log("NetworkStream timed out");
					bContinueDownloading = false;
					successfulDownload = false;
				}

				// Example: with contentLength 1000000 and n 500000, this gives 0.5 and
				// percentComplete 0.25. Reaching the full length holds it at 0.98 and marks
				// success.
				downloadComplete = n / (float)contentLength;
				if(downloadComplete >= 1f)
				{
					downloadComplete = .98f;
					bContinueDownloading = false;
					successfulDownload = true;
				}
				
				percentComplete = downloadComplete * .5f;
			}
			catch(Exception e)
			{
				Debug.Log((e.InnerException ?? e).ToString());
				bContinueDownloading = false;
				successfulDownload = false;
			}
			
			yield return 0;
		}		
		// Cleanup runs however the loop ended, including on failure.
		buffer = null;
		
		dlStream.Flush();
		dlStream.Close();
		
		client.Close();
		
		networkStream.Dispose();

		downloadComplete = 1f;
	}
	
	void OnApplicationFocus( bool focus )
	{
		if(!focus){
			bContinueDownloading = false;
			successfulDownload = false;
		}
	}
	
	void OnApplicationQuit()
	{
		if(File.Exists(Application.persistentDataPath + "/download.zip"))
		{
			File.Delete(Application.persistentDataPath + "/download.zip");
		}
	}

	void OnApplicationPause(bool pause)
	{
		if(pause){
			bContinueDownloading = false;
			successfulDownload = false;
		}
	}

	/// <summary>
	/// Completes a read started with this as callback, appends the bytes, and marks success once n
	/// reaches contentLength.
	/// </summary>
	public void EndReading(IAsyncResult ar)
	{
		int endRead = networkStream.EndRead(ar);
		if (endRead == 0)
		{
			bContinueDownloading = false;
			return;
		}

		n += endRead;
		dlStream.Write(buffer, 0, endRead);
		if (n < contentLength)
		{
			initRead = true;
		}
		else
		{
			bContinueDownloading = false;
			successfulDownload = true;
		}
	}

	public IEnumerator DownloadAndProcessZip(string path, string pathToSaveFilesTo)
	{
		successfulDownload = false;
		percentComplete = 0;
		
		// Waits until DownloadZip finishes.
		yield return StartCoroutine(DownloadZip(path));

		
		if(successfulDownload)
		{
			percentComplete = downloadComplete * .5f;
			using (FileStream zipFileStream = new FileStream(Application.persistentDataPath + "/download.zip", FileMode.Open))
			{
				percentComplete = .5f;
				
				if (!Directory.Exists(pathToSaveFilesTo))
				{
					Directory.CreateDirectory(pathToSaveFilesTo);
				}
				yield return 0;
								
				ZipFile zipFile = new ZipFile(zipFileStream);
				int numInFile = (int)zipFile.Count;
				int numUnzipped = 0;
				
				foreach (ZipEntry entry in zipFile)
				{
					// Directories only advance progress, capped at 1 rather than 0.95.
					if (!entry.IsFile)
					{
						numUnzipped++;
						percentComplete = Mathf.Min(1f, .5f + .5f * ((float)numUnzipped / (float)numInFile));
						yield return 0;
						continue;
					}
					
					string lastSlash = "/";
					// A separator is added only if the target path lacks a trailing '/'.
					if(pathToSaveFilesTo.LastIndexOf('/') == pathToSaveFilesTo.Length-1)
					{
						lastSlash = string.Empty;
					}
					
					
					// Path.GetFileName drops the entry's folders, so every file lands directly in
					// the target folder and same names overwrite each other.
					string fileName = pathToSaveFilesTo + lastSlash + Path.GetFileName(entry.Name);
					
					using (Stream zipStream = zipFile.GetInputStream(entry))
					{
						int size = 4096;
						byte[] buffer = new byte[size];
					
						
						using (FileStream streamWriter = File.Create(fileName))
						{
							StreamUtils.Copy(zipStream, streamWriter, buffer);
							
							streamWriter.Dispose();
							zipStream.Dispose();
						}
						buffer = null;
					}
					
					numUnzipped++;
					// Example: with 10 entries and 4 done, this gives 0.5 + 0.45 * 0.4 = 0.68.
					percentComplete = Mathf.Min(.95f, .5f + .45f * ((float)numUnzipped / (float)numInFile));
					yield return 0;
				}
				
				if (zipFile != null)
				{
					// Makes Close also close zipFileStream before the using block disposes it.
					zipFile.IsStreamOwner = true;
					zipFile.Close();
					zipFile = null;
				}
				yield return 0;
			}
			yield return 0;
		}

		// Runs before download.zip is deleted, whether or not extraction ran.
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		
		percentComplete = 1;
		
		if(File.Exists(Application.persistentDataPath + "/download.zip"))
		{
			File.Delete(Application.persistentDataPath + "/download.zip");
		}
	}
}
