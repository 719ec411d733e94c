using System;
using System.Threading;
using AppKit;
using Foundation;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.ImageServiceProvider;
using Oblatix.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.TimelineCommandGenerators.TimelineFactories;
using ManicTime.Client.Tracker.EventTracking.Events;
using Oblatix.ManicTime.Shared;
using System.Linq;

namespace ManicTimeTracker.Mac
{
	public class MacApplicationGroupValueProvider : ApplicationGroupValueProvider
	{
		private readonly IImageServiceProvider _imageServiceProvider;
		private SynchronizationContext _synchronizationContext;

		private readonly LruCache<string, Tuple<byte[], byte[]>> _iconCache;
		private readonly LruCache<string, int> _colorCache;

		public MacApplicationGroupValueProvider(IImageServiceProvider imageServiceProvider, SynchronizationContext synchronizationContext)
		{
			_imageServiceProvider = imageServiceProvider;
			_synchronizationContext = synchronizationContext;

			// Cache 100 last used items
			_iconCache = new LruCache<string, Tuple<byte[], byte[]>>(100);
			_colorCache = new LruCache<string, int>(100);
		}

		public override int Color(ApplicationChanged applicationChanged)
		{
			var key = this.FullPath(applicationChanged)?.ToLowerInvariant();
			// A null path skips the cache both ways, so its colour is recomputed on every call.
			if (key != null && this._colorCache.TryGetValue(key, out var value))
				return value;
			// Derived from the 32 pixel icon, which itself comes from the icon cache.
			value = this._imageServiceProvider.GetAverageColor(this.Icon32(applicationChanged));
			if (key != null)
				this._colorCache[key] = value;
			return value;
		}

		public override byte[] Icon16(ApplicationChanged applicationChanged)
		{
			var icons = this.GetIcons(applicationChanged);
			return icons?.Item1;
		}

		public override byte[] Icon32(ApplicationChanged applicationChanged)
		{
			var icons = this.GetIcons(applicationChanged);
			return icons?.Item2;
		}

		static byte[] ExtractImage(NSImage img, int width)
		{
			// for some reason asking specific size still gives first image if file has multiple images
			var imageRep = img.Representations().FirstOrDefault(t => t.PixelsWide == width);
			// No representation of exactly this pixel width gives null instead of a scaled image.
			if (imageRep == null) return null;

			using var dstImage = new NSImage(imageRep.Size);
			dstImage.AddRepresentation(imageRep);

			using var data = dstImage.AsTiff();
			using var dstRep = NSBitmapImageRep.ImageRepFromData(data) as NSBitmapImageRep;
			using (var properties = new NSDictionary())
			using (var imageData = dstRep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, properties))
			using (var stream = imageData.AsStream())
			{
				stream.Position = 0;
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Returns null when lookup fails, which makes Icon16 and Icon32 return null.
		/// </summary>
		private Tuple<byte[], byte[]> GetIcons(ApplicationChanged applicationChanged)
		{
			try
			{
				var fullPath = FullPath(applicationChanged);
				// Keys are lower-cased so paths differing only in case share one cache entry; a
				// null path throws here and is logged below.
				var key = fullPath.ToLowerInvariant();
				if (!this._iconCache.TryGetValue(key, out var value))
				{
					value = CreateIcons(fullPath);
					// A tuple with null entries is cached too, so a failed lookup is not retried
					// until it is evicted.
					this._iconCache[key] = value;
				}
				return value;
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError("Failed to ge icon: " + applicationChanged.ProcessName);
				ApplicationLog.WriteError(ex);
				return null;
			}
		}

		private Tuple<byte[], byte[]> CreateIcons(string fullPath)
		{
			byte[] icon16 = null, icon32 = null;

			// Runs synchronously on the captured context, so AppKit calls happen on that thread
			// and the locals are filled before the tuple is built below.
			_synchronizationContext.Send(
				_ =>
				{
					try
					{
						if (fullPath == null)
						{
							return;
						}

						// Releases the native objects autoreleased by the icon and image calls
						// once this block ends.
						using var pool = new NSAutoreleasePool();
						using var image = NSWorkspace.SharedWorkspace.IconForFile(fullPath);

						icon16 = ExtractImage(image, 16);
						icon32 = ExtractImage(image, 32);
					}
					catch (Exception ex)
					{
						// many apps may just fail with no obvious reason
						ApplicationLog.WriteError("Path: " + fullPath);
						ApplicationLog.WriteError(ex);
					}
				}, null);

			return Tuple.Create(icon16, icon32);
		}
	}
}
