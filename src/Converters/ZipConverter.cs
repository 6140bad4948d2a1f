using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ionic.Zip;
using MusicApp.Models;

namespace MusicApp.Converters
{
	/// <summary>
	/// Builds, unpacks and restores the backup zip holding song files and the database, using
	/// AppInfo paths and the shared Configuration connection.
	/// </summary>
	public class ZipConverter
	{
		public async Task CreateZipFile()
		{
			try
			{

				string sourceDir = AppInfo.AppDataTempDirPath;
				string zipFilePath = Path.Combine(AppInfo.AppDataDirPath, AppInfo.backupzipfilename);
				// Created before saving so the folder exists for the backup steps that follow.
				Directory.CreateDirectory(AppInfo.AppDataTempbackupzipDirPath);
				using (ZipFile zip = new ZipFile())
				{
					zip.AddDirectory(sourceDir);// Add the directory to the zip file
					zip.Save(zipFilePath);// Save the zip file
				}
				Console.WriteLine("Zip file created successfully.");
				// The new zip is then moved into the temp directory, which is wiped and recreated
				// first, so it cannot be used as the zip's source afterwards.
				await CopybackupzipFile();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error creating zip file: " + ex.Message);
			}
		}
		public async Task<bool> DecompressFile()
		{
			bool res = false;
			try
			{
				string zipFilePath = AppInfo.AppDataTempDirPath + "/" + AppInfo.backupFolder + "/" + AppInfo.backupzipfilename;
				string extractPath = AppInfo.TempAppsongszip + "/";
				// Read the zip file
				using (ZipFile zip = ZipFile.Read(zipFilePath))
				{
					// Every entry is checked before extraction, so one entry resolving outside the
					// target aborts the whole extract with nothing written.
					EnsureEntriesWithin(zip, extractPath);
					// Extract all files to the specified path
					zip.ExtractAll(extractPath, ExtractExistingFileAction.OverwriteSilently); // Overwrite if exists
				}
				if (File.Exists(zipFilePath))
				{
					// Removing the archive afterwards keeps a later restore from reading a stale
					// copy.
					File.Delete(zipFilePath);//for restore smooth operation
				}
				res = true;
				Console.WriteLine("Zip file extracted successfully.");
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error extracting zip file: " + ex.Message);
			}
			return res;
		}
		public async Task<bool> DecompressSingleFile(string folderName, string fileName)
		{
			bool res = false;
			try
			{
				string zipFilePath = AppInfo.AppDataTempDirPath + "/" + folderName + "/" + fileName;
				string extractPath = AppInfo.AppDataTempDirPath + "/";
				// Read the zip file
				using (ZipFile zip = ZipFile.Read(zipFilePath))
				{
					EnsureEntriesWithin(zip, extractPath);
					// Extract all files to the specified path
					zip.ExtractAll(extractPath, ExtractExistingFileAction.OverwriteSilently); // Overwrite if exists
				}
				if (File.Exists(zipFilePath))
				{
					File.Delete(zipFilePath);//for restore smooth operation
				}
				res = true;
				Console.WriteLine("Zip file extracted successfully.");
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error extracting zip file: " + ex.Message);
			}
			return res;
		}
		public async Task CopyFiles()
		{
			try
			{
				string sourceDirectory = AppInfo.AppSongDir;
				var tempdirectory = Path.Combine( AppInfo.AppMusicDirPath,"temp", AppInfo.backupFolder);
				if (!Directory.Exists(tempdirectory))
				{
					Directory.CreateDirectory(tempdirectory);
					DirectoryInfo dr = new DirectoryInfo(tempdirectory);
					// Hidden is set only on first creation; the directory is deleted and recreated
					// just below, so the attribute does not survive.
					dr.Attributes = FileAttributes.Hidden;
				}
				if (Directory.Exists(tempdirectory))
				{
					// Delete the directory
					Directory.Delete(tempdirectory, true);
				}
				// Get all files in the source directory
				string[] files = Directory.GetFiles(sourceDirectory);
				if (!Directory.Exists(tempdirectory))
				{
					Directory.CreateDirectory(tempdirectory);
				}
				// Copy each file to the destination directory
				foreach (string filePath in files)
				{
					string fileName = Path.GetFileName(filePath);
					string destinationFileName = Path.Combine(tempdirectory, fileName);
					File.Copy(filePath, destinationFileName);
				}
			}
			catch (Exception ex)
			{
				throw;
			}
		}
		public async Task CopydatabaseFile()
		{
			try
			{
				string sourceFileName = AppInfo.AppDataDirPath;
				string destinationDirectory = Path.Combine(AppInfo.AppMusicDirPath, "temp", AppInfo.backupFolder);
				if (!Directory.Exists(destinationDirectory))
				{
					Directory.CreateDirectory(destinationDirectory);
					DirectoryInfo dr = new DirectoryInfo(destinationDirectory);
					dr.Attributes = FileAttributes.Hidden;
				}
				// Get all files in the source directory
				string[] files = Directory.GetFiles(sourceFileName);
				// Picks the first file whose path contains the name; if none matches, Path.Combine
				// throws, and the error goes to the caller like a failed copy.
				string fileName1 = files.FirstOrDefault(x => x.Contains("appdata.dat"));
				// Copy the database file to the destination directory
				string fileName = Path.GetFileName(fileName1);
				string destinationFileName = Path.Combine(destinationDirectory, fileName);
				File.Copy(fileName1, destinationFileName, true);

			}
			catch (Exception ex)
			{
				throw;
			}
		}
		public async Task CopybackupzipFile()
		{
			try
			{
				string sourceFileName = AppInfo.AppDataDirPath;
				string destinationDirectory = AppInfo.AppDataTempDirPath;
				// Recreate the destination directory
				if (Directory.Exists(destinationDirectory))
				{
					// Delete the directory
					Directory.Delete(destinationDirectory, true);
				}
				if (!Directory.Exists(destinationDirectory))
				{
					Directory.CreateDirectory(destinationDirectory);
				}
				// Get all files in the source directory
				string[] files = Directory.GetFiles(sourceFileName);
				// Copy the backup zip file to the destination directory
				string fileName1 = files.FirstOrDefault(x => x.Contains(AppInfo.backupzipfilename));
				string fileName = Path.GetFileName(fileName1);
				string destinationFileName = Path.Combine(destinationDirectory, fileName);
				File.Copy(fileName1, destinationFileName, true);
				if (File.Exists(fileName1))
				{
					// The source zip is deleted only after the copy succeeds, since a failed copy
					// throws first.
					File.Delete(fileName1);//for restore smooth operation
				}
			}
			catch (Exception ex)
			{
			}
		}
		public async Task<bool> CopyRestorezipFile()
		{
			bool res = false;
			try
			{
				// The database connection is closed before files are replaced so the database file
				// can be overwritten, and reopened only on success.
				config.CloseConnection();
				if (await DecompressSingleFile(AppInfo.backupFolder, AppInfo.backupzipfilename))
				{
					string sourceDirectory = AppInfo.AppDataTempDirPath + "/" + AppInfo.backupFolder;
					string destinationDirectory = AppInfo.AppSongDir;
					string destinationDatabase = AppInfo.AppDataDirPath;
					if (Directory.Exists(destinationDirectory))
					{
						// Delete the directory
						Directory.Delete(destinationDirectory, true);
					}
					if (!Directory.Exists(destinationDirectory))
					{
						Directory.CreateDirectory(destinationDirectory);
					}
					// Get all files in the source directory
					string[] files = Directory.GetFiles(sourceDirectory);
					// Copy each file to the destination directory
					foreach (string filePath in files)
					{
						// Files whose path contains the database file name go to the data folder;
						// all others go to the song folder.
						if (!filePath.Contains(AppInfo.AppDbFileName))
						{
							string fileName = Path.GetFileName(filePath);
							string destinationFileName = Path.Combine(destinationDirectory, fileName);
							// The song folder was just recreated empty, so this check only skips
							// duplicate names within one extract.
							if (!File.Exists(destinationFileName))
							{
								File.Copy(filePath, destinationFileName, true);
							}
						}
						else
						{
							string fileName = Path.GetFileName(filePath);
							string destinationFileName = Path.Combine(destinationDatabase, fileName);
							File.Copy(filePath, destinationFileName, true);
						}
					}
					// The whole temp tree, including the extracted backup, is removed once the
					// copy is done.
					if (Directory.Exists(AppInfo.AppDataTempDirPath))
					{
						// Delete the directory
						Directory.Delete(AppInfo.AppDataTempDirPath, true);
					}
					config.OpenConnection();
					res = true;
				}
				else
				{
					res = false;
				}
			}
			catch (Exception ex)
			{
			}
			return res;
		}
		/// <summary>
		/// The folder inside a backup zip that holds the database: the name the backup had when it
		/// was made, whatever the file is called now. Null when the zip holds no database or can't
		/// be read.
		/// </summary>
		public string GetDbFolder(string zipFilePath)
		{
			try
			{
				using (ZipFile zip = ZipFile.Read(zipFilePath))
				{
					return zip.EntryFileNames.Where(n => Path.GetFileName(n) == AppInfo.AppDbFileName).Select(n => Path.GetDirectoryName(n)).FirstOrDefault();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error reading zip file: " + ex.Message);
			}
			return null;
		}
		public async Task<bool> CopyRestoreSinglezipFile(string CfolderName, string CfileName)
		{
			bool res = false;
			try
			{
				config.CloseConnection();
				// Files are restored from the folder that holds the database; a zip without one
				// fails before the song folder is emptied.
				string dbFolder = GetDbFolder(AppInfo.AppDataTempDirPath + "/" + CfolderName + "/" + CfileName);
				if (dbFolder != null && await DecompressSingleFile(CfolderName, CfileName))
				{
					string sourceDirectory = AppInfo.AppDataTempDirPath + "/" + dbFolder;
					string destinationDirectory = AppInfo.AppSongDir;
					string destinationDatabase = AppInfo.AppDataDirPath;
					if (Directory.Exists(destinationDirectory))
					{
						// Delete the directory
						Directory.Delete(destinationDirectory, true);
					}
					if (!Directory.Exists(destinationDirectory))
					{
						Directory.CreateDirectory(destinationDirectory);
					}
					// Get all files in the source directory
					string[] files = Directory.GetFiles(sourceDirectory);
					// Copy each file to the destination directory
					foreach (string filePath in files)
					{
						if (!filePath.Contains(AppInfo.AppDbFileName))
						{
							string fileName = Path.GetFileName(filePath);
							string destinationFileName = Path.Combine(destinationDirectory, fileName);
							if (!File.Exists(destinationFileName))
							{
								File.Copy(filePath, destinationFileName, true);
							}
						}
						else
						{
							string fileName = Path.GetFileName(filePath);
							string destinationFileName = Path.Combine(destinationDatabase, fileName);
							File.Copy(filePath, destinationFileName, true);
						}
					}
					if (Directory.Exists(AppInfo.AppDataTempDirPath))
					{
						// Delete the directory
						Directory.Delete(AppInfo.AppDataTempDirPath, true);
					}
					config.OpenConnection();
					res = true;
				}
				else
				{
					res = false;
				}
			}
			catch (Exception ex)
			{
			}
			return res;
		}
		private static void EnsureEntriesWithin(ZipFile zip, string extractPath)
		{
			// The trailing separator stops a sibling such as "dir2" passing a prefix check against
			// "dir".
			string basePath = Path.GetFullPath(extractPath);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}
			foreach (ZipEntry entry in zip)
			{
				string target = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
				// Case-insensitive to match Windows paths; a "../" entry that resolves outside the
				// base throws before any extraction.
				if (!target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
				{
					throw new IOException("Zip entry is outside the extraction folder: " + entry.FileName);
				}
			}
		}
		Configuration config = Configuration.GetInstance;
	}
}
