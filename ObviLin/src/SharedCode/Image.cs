/*
 * Keeps cached receipt images and route files in the app's personal folder and downloads them when
 * they are missing or stale. Cache names follow "imgcache_{ID}_{scale}_{PID}" with a .jpg or
 * .route extension, and CreateCache, CleanUpCache and CalculateCacheSize rely on that "imgcache_"
 * prefix. FromUrl returns a fresh cached file through its callback, or downloads it while
 * recording the download in DownloadingDic under "{ID}_{scale}". IsDownloading flags those
 * entries, and FromUrl passes the flag to its callback when the download ends. The sizing helpers
 * keep the aspect ratio and never enlarge an image.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using SharedCode.Entity;
using SharedCode.WebService;
using ObviLin.Droid;
using Android.Graphics;
using Path = System.IO.Path;

namespace SharedCode
{
	public static class Image
	{
		public enum Scale
		{
			Raw,
			Orginal,
			Thumbnail
		}

		/// <summary>
		/// Longest side that GetThumbnailSize scales down to; smaller images pass through
		/// unchanged.
		/// </summary>
		public static int ThumbnailMaxSize = 128;

		/// <summary>
		/// Downloads in progress, keyed "{ID}_{scale}". Each value starts false, is set true by
		/// IsDownloading, and is read and removed by FromUrl when the download finishes.
		/// </summary>
		static Dictionary<string, bool> DownloadingDic = new Dictionary<string, bool>();

		/// <summary>
		/// Get Image File Path in cache folder.
		/// </summary>
		public static string GetFilePath(ReceiptEntity r, Scale scale)
		{
			var Dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			// A PID of 0 is written back to the entity as 1, so these names match the "_1" names
			// that CreateCache builds. Example: ID 42, PID 0, Thumbnail gives
			// "imgcache_42_Thumbnail_1.jpg".
			if (r.PID == 0)
			{
				r.PID = 1;
			}

			// Route files ignore the requested scale and always use Raw with a .route extension,
			// so every scale maps to one file.
			if (r.mime.StartsWith("text/route"))
			{
				return Path.ChangeExtension(
					Path.Combine(Dir, string.Format("imgcache_{0}_{1}_{2}", r.ID, Scale.Raw, r.PID)),
					"route");
			}

			return Path.ChangeExtension(
				Path.Combine(Dir, string.Format("imgcache_{0}_{1}_{2}", r.ID, scale, r.PID)),
				"jpg");
		}

		/// <summary>
		/// Get Image File Path in cache folder.
		/// </summary>
		public static string GetFilePath(string url)
		{
			var Dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			var idx = url.LastIndexOf("/");
			if (idx == -1)
			{
				idx = url.LastIndexOf("\\");
			}

			var str = url.Substring(idx + 1);

			return Path.ChangeExtension(
				Path.Combine(Dir, str),
				"jpg");
		}

		/// <summary>
		/// Generate a temporary path of file in cache folder
		/// </summary>
		public static string GetTempPath()
		{
			var Dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			return Path.ChangeExtension(
				Path.Combine(Dir, string.Format("imgcache_{0}", Guid.NewGuid())),
				"jpg");
		}

		/// <summary>
		/// Example: ".../imgcache_abc.jpg" gives "_abc". The leading underscore is kept and the
		/// last four characters are dropped, which assumes a four-character extension such as
		/// ".jpg".
		/// </summary>
		public static string GetTempUniqueIDFromTempPath(string filePath)
		{
			var start = filePath.LastIndexOf('_');
			return filePath.Substring(start, filePath.Length - 4 - start);
		}

		/// <summary>
		/// Create real cache file from temporary file with imgId
		/// </summary>
		public static void CreateCache(string filePath, string imgId)
		{
			if (File.Exists(filePath))
			{
				// Cutting at the last '_' turns a GetTempPath name ".../imgcache_{guid}.jpg" into
				// ".../imgcache", so the targets match GetFilePath's names for imgId with PID 1.
				var str = filePath.Substring(0, filePath.LastIndexOf('_'));
				var o = str + "_" + imgId + "_Orginal_1.jpg";
				var t = str + "_" + imgId + "_Thumbnail_1.jpg";

				System.Console.WriteLine(filePath);
				System.Console.WriteLine(o);
				System.Console.WriteLine(t);

				// The temporary file becomes the thumbnail, and a copy of it becomes the original.
				// File.Copy and File.Move without an overwrite flag throw if the target exists.
				File.Copy(filePath, o);
				File.Move(filePath, t);
			}
		}

		/// <summary>
		/// Clean up cache files older than 1 week by default.
		/// </summary>
		public static void CleanUpCache(bool empty = false)
		{
			// Runs on a thread-pool thread, so the call returns before anything is deleted. With
			// empty set, every "imgcache_" file goes. Otherwise a file stays while its last write
			// plus Constant.ImageCahgeExpiryDay days is not before now; with 7 days, a file
			// written 3 days ago is kept.
			ThreadPool.QueueUserWorkItem((s) =>
			{
				var Dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

				var files = Directory.EnumerateFiles(Dir, "imgcache_*");
				foreach (var f in files)
				{
					if (!empty)
					{
						var modified = File.GetLastWriteTime(f);
						modified = modified.AddDays(Constant.ImageCahgeExpiryDay);

						if (modified.CompareTo(DateTime.Now) >= 0)
						{
							continue;
						}
					}

					File.Delete(f);
				}

			});
		}


		/// <summary>
		/// Calculate cache folder size
		/// </summary>
		/// <param name="callback"></param>
		public static void CalculateCacheSize(Action<int> callback)
		{
			// The sum is computed on a thread-pool thread, and the callback runs there too, not on
			// the UI thread.
			ThreadPool.QueueUserWorkItem((s) =>
			{
				int cacheSize = 0;
				var Dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

				var files = Directory.EnumerateFiles(Dir, "imgcache_*");
				foreach (var f in files)
				{
					cacheSize += (int)new FileInfo(f).Length;
				}

				if (callback != null)
				{
					callback(cacheSize);
				}
			});
		}

		/// <summary>
		/// Calculate proper thumbnail size depend on orginal size
		/// </summary>
		public static float[] GetThumbnailSize(float w, float h)
		{
			var newWidth = w;
			var newHeight = h;

			// The longer side becomes ThumbnailMaxSize and the other keeps the ratio. Example:
			// 512x256 gives 128x64, a square 300x300 takes the else branch and gives 128x128, and
			// 100x50 is returned as is.
			if (w > ThumbnailMaxSize || h > ThumbnailMaxSize)
			{
				if (w > h)
				{
					newWidth = ThumbnailMaxSize;
					newHeight = (newWidth * h) / w;
				}
				else
				{
					newHeight = ThumbnailMaxSize;
					newWidth = (newHeight * w) / h;
				}
			}

			return new float[] {newWidth, newHeight};
		}

		/// <summary>
		/// Calculate proper image size that less than maxW and maxH
		/// </summary>
		public static float[] GetMaxSize(float imgW, float imgH, float maxW, float maxH)
		{
			float newWidth, newHeight;
			// Caps the longer side first, then caps the other side if it still overflows. Example:
			// 2000x1000 inside 800x300 gives 800x400; 400 exceeds 300, so the result is 600x300.
			if (imgW > imgH)
			{
				newWidth = maxW > imgW ? imgW : maxW;
				newHeight = (newWidth * imgH) / imgW;

				if (newHeight > maxH)
				{
					newHeight = maxH;
					newWidth = (newHeight * imgW) / imgH;
				}
			}
			else
			{
				newHeight = maxH > imgH ? imgH : maxH;
				newWidth = (newHeight * imgW) / imgH;

				if (newWidth > maxW)
				{
					newWidth = maxW;
					newHeight = (newWidth * imgH) / imgW;
				}
			}

			return new float[] {newWidth, newHeight};
		}
		
		public static bool IsDownloading(long id)
		{
			// Checks Thumbnail, then Orginal, then Raw, and marks only the first key it finds.
			if (DownloadingDic.ContainsKey($"{id}_{Scale.Thumbnail}"))
			{
				DownloadingDic[$"{id}_{Scale.Thumbnail}"] = true;
				return true;
			}

			if (DownloadingDic.ContainsKey($"{id}_{Scale.Orginal}"))
			{
				DownloadingDic[$"{id}_{Scale.Orginal}"] = true;
				return true;
			}

			if (DownloadingDic.ContainsKey($"{id}_{Scale.Raw}"))
			{
				DownloadingDic[$"{id}_{Scale.Raw}"] = true;
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Return Image File Path in cache folder
		/// If image is not in cache, it will call API to download from URL
		/// </summary>
		public static async void FromUrl(ReceiptEntity r, Scale scale, Action<string,
			RouteFileEntity, bool> callback, Action error)
		{
			try
			{
				// If a download for this ID and scale is already running, the call returns without
				// invoking either callback.
				if (DownloadingDic.ContainsKey($"{r.ID}_{scale}"))
				{
					return;
				}

				if (r.ReportID != null && r.ReportID > 0 && r.mime.StartsWith("travel/"))
				{
					error?.Invoke();
					return;
				}

				string URL;
				var filepath = GetFilePath(r, scale);
				if (File.Exists(filepath))
				{
					var modified = File.GetLastWriteTime(filepath);
					modified = modified.AddDays(Constant.ImageCahgeExpiryDay);

					// A cached file is used only while its last write plus the expiry days is
					// later than now. An older file falls through to a new download.
					if (modified.CompareTo(DateTime.Now) > 0)
					{
						if (filepath.EndsWith(".jpg"))
						{
							callback?.Invoke(filepath, null, false);
						}
						else
						{
							var route = new RouteFileEntity(File.ReadAllLines(filepath));
							callback?.Invoke(null, route, false);
						}

						return;
					}
				}

				// Only Orginal uses URL_Scale1; Thumbnail and Raw both use URL_Scale2.
				URL = scale == Scale.Orginal ? r.URL_Scale1 : r.URL_Scale2;
				
				if (!r.IsRoute)
				{
					// The key is registered before the download starts, so repeat calls and
					// IsDownloading can see it. On failure the key is removed and the exception
					// goes on to the outer catch, which calls error.
					DownloadingDic.Add($"{r.ID}_{scale}", false);
					try
					{
						using (var Client = new HttpClientWithProgress(URL, filepath))
						{
							await Client.StartDownload();
						}
					}
					catch
					{
						DownloadingDic.Remove($"{r.ID}_{scale}");
						throw;
					}

					bool isCacelled = false;
					DownloadingDic.TryGetValue($"{r.ID}_{scale}", out isCacelled);
					DownloadingDic.Remove($"{r.ID}_{scale}");

					int retry = 0;
					// Checks for the file up to three times, blocking the thread for 500 ms after
					// each miss. Setting retry to 9 ends the loop after a hit. If the file never
					// appears, no callback runs.
					do
					{
						if (File.Exists(filepath))
						{
							callback?.Invoke(filepath, null, isCacelled);
							retry = 9;
						}
						else
						{
							retry++;
							Thread.Sleep(500);
						}
					} while (retry < 3);

					return;
				}

				MainService ApiService = new MainService();

				// For "User" and "Report" folders the URL comes from the service. Any other folder
				// name keeps the scale URL chosen above.
				if (!string.IsNullOrEmpty(r.FolderName))
				{
					if (r.FolderName.StartsWith("User"))
					{
						URL = await ApiService.emGet_WalletFileURL(
							r.UserID.Value,
							r.ID,
							0,
							false,
							false
						);
					}
					else if (r.FolderName.StartsWith("Report"))
					{
						URL = await ApiService.emGet_FileAttachmentURL(
							r.ReportID.Value,
							r.ID,
							0,
							false,
							false);
					}

					using (var Client = new HttpClientWithProgress(URL, filepath))
					{
						await Client.StartDownload();
					}

					if (File.Exists(filepath))
					{
						callback?.Invoke(null, new RouteFileEntity(File.ReadAllLines(filepath)), false);

						return;
					}
				}
				else if (r.route != null)
				{
					callback?.Invoke(null, r.route, false);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				error?.Invoke();
			}
		}

		public static void RotateImageCahce(ReceiptEntity r)
		{
			// Both the original and the thumbnail file must exist and decode. Each one is rotated
			// 90 degrees and written back over itself as JPEG at quality 100.
			var oFilePath = GetFilePath(r, Scale.Orginal);
			var tFilePath = GetFilePath(r, Scale.Thumbnail);

			var oBitMap = BitmapFactory.DecodeFile(oFilePath);
			var tBitMap = BitmapFactory.DecodeFile(tFilePath);

			Matrix rotMat = new Matrix();
			rotMat.SetRotate(90);
			Bitmap oRotBitMap = Bitmap.CreateBitmap(oBitMap, 0, 0, oBitMap.Width, oBitMap.Height, rotMat, true);
			Bitmap tRotBitMap = Bitmap.CreateBitmap(tBitMap, 0, 0, tBitMap.Width, tBitMap.Height, rotMat, true);

			using (var outputStream = new FileStream(oFilePath, FileMode.Create))
			{
				oRotBitMap.Compress(Bitmap.CompressFormat.Jpeg, 100, outputStream);
			}

			using (var outputStream = new FileStream(tFilePath, FileMode.Create))
			{
				tRotBitMap.Compress(Bitmap.CompressFormat.Jpeg, 100, outputStream);
			}
		}

		public static int GetImageByMime(string mime)
		{
			// Picks a placeholder drawable by mime prefix; any other mime gets the generic one.
			if (mime.StartsWith("application/pdf"))
			{
				return Resource.Drawable.img_pdf_notfound;
			}
			else if (mime.StartsWith("text/route"))
			{
				return Resource.Drawable.img_route_not_found;
			}
			else if (mime.StartsWith("application/octet"))
			{
				return Resource.Drawable.img_unknow_not_found;
			}
			else
			{
				return Resource.Drawable.img_not_found;
			}
		}
	}
}
