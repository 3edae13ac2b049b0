/*
 * Extracts zip archives held in memory, and gzip files on disk, to the file system.
 */
using System.IO;
using System.IO.Compression;

namespace RiftAnalytics
{
	public static class CompressionManager
	{
		public static void DecompressZip(this byte[] zippedData, string _sDestinyPath)
		{
			using (var memoryStream = new MemoryStream(zippedData))
			using (var archive = new ZipArchive(memoryStream))
			{
				foreach (var entry in archive.Entries)
				{
					// Entries with an empty Name, such as directory entries, are skipped. The rest
					// are written flat by name alone, so folder structure is dropped and
					// ExtractToFile throws if the target file already exists.
					if (!string.IsNullOrEmpty(entry.Name))
					{
						string fullPath = Path.Combine(_sDestinyPath, entry.Name);
						entry.ExtractToFile(fullPath);
						UnityEngine.Debug.Log("Extracted: " + entry.Name);
					}
				}
			}
		}

		public static void DecompressGZ(string inputFilePath, string outputFilePath)
		{
			using (FileStream originalFileStream = File.OpenRead(inputFilePath))
			using (FileStream decompressedFileStream = File.Create(outputFilePath))
			using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
			{
				// Copia os dados descompactados para o novo arquivo
				decompressionStream.CopyTo(decompressedFileStream);
			}
		}
	}
}
