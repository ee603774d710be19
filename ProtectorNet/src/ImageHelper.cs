/*
 * Decodes base64 image text into images and stores or deletes them as PNG files under a per-tenant
 * subfolder of the site's content Uploads directory. Every file path is built by
 * GetUploadFilePath, which rejects any name that resolves outside that directory.
 */
using System;
using System.Drawing;
using System.IO;
using ServiceStack.WebHost.Endpoints;

namespace ProtectorNet
{
	public static class ImageHelper
	{
		public static Image GetImage(string data, int maxSize)
		{
			// Only the text after the "base64," marker is decoded, so any header before it is
			// skipped.
			var startIndex = data.IndexOf("base64,");

			var content = Convert.FromBase64String(data.Substring(startIndex + 7));

			// maxSize is in megabytes of decoded bytes: with maxSize 2, content of up to 2,000,000
			// bytes is accepted.
			if (content.Length > 1000000 * maxSize)
			{
				throw new InvalidOperationException(string.Format("Image Exceeds {0}MB", maxSize));
			}

			// The stream must stay open for the lifetime of the returned image.
			var ms = new MemoryStream(content, 0, content.Length);
			ms.Write(content, 0, content.Length);
			ms.Position = 0;
			return Image.FromStream(ms, true);
		}

		public static void DeleteImage(ITenantConfig config, int id, string folder)
		{
			var path = "";

			// A tenant with an empty Guid id gets no tenant segment, since Path.Combine ignores
			// the empty string.
			if (config.Tenant.Id != Guid.Empty) path = config.TenantId;

			var filePath = GetUploadFilePath(folder, path, id + ".png");
			
			try {
				// Any exception from the delete is ignored.
				File.Delete(filePath);
			} catch {}
		}
		public static void DeleteImage(ITenantConfig config, string file, string folder)
		{
			var path = "";

			if (config.Tenant.Id != Guid.Empty) path = config.TenantId;

			var filePath = GetUploadFilePath(folder, path, file + ".png");
			try {
				File.Delete(filePath);
			} catch {}
		}

		public static void SaveImage(this Image image, ITenantConfig config, string id, string folder)
		{
			var path = "";
			if (config.Tenant.Id != Guid.Empty) path = config.TenantId;

			var filePath = GetUploadFilePath(folder, path, id + ".png");

			var rootPath = Path.GetDirectoryName(filePath);

			// Creating the directory first keeps Save from failing for a new tenant or folder.
			if (!Directory.Exists(rootPath))
			{
				Directory.CreateDirectory(rootPath);
			}
		
			image.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);

		}

		private static string GetUploadFilePath(string folder, string path, string fileName)
		{
			var uploadsRoot = Path.GetFullPath(Path.Combine(EndpointHost.VirtualPathProvider.RootDirectory.RealPath, "content\\Uploads\\"));
			// GetFullPath collapses segments such as ".." before the prefix check, so a folder of
			// "..\\x" resolves outside Uploads and throws.
			var filePath = Path.GetFullPath(Path.Combine(uploadsRoot, folder, path, fileName));

			if (!filePath.StartsWith(uploadsRoot, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("Invalid image path");
			}

			return filePath;
		}
	}
}
