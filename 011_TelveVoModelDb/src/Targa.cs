using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;


namespace TelveVo.ModelDb
{
	/// <summary>
	/// Provides Image-capabilites for *.tga files.
	/// </summary>
	[ComVisible(false)]
	public class Targa
	{
		private struct TargaHeader
		{
			public byte id_len;        /* Identifikationsfältets längd */
			public byte cmap_type;     /* pallettyp (finns inte med då vi endast använder 24- och 32bpp.) */
			public byte image_type;     /* bildtyp (Oftast 2) */
			/* Fält 4 Pallett info (h-ner kan ignoreras då vi endast använder true-color 24- och 32bpp) */
			public ushort cmap_start;   /* offeset */
			public ushort cmap_num;	 /* antalet poster i pallettabellen */
			public byte cmap_size;     /* palett-entry-size (24-, 32bpp) */
			public ushort horz_org;     /* bildens horisontella ursprung (koordinat) */
			public ushort vert_org;     /* bildens vertikala ursprung (koordinat) */
			public ushort width;        /* bredden på tga-bilden i pixlar. */
			public ushort height;       /* Höjden på tga-bilden i pixlar. */
			public byte bpp;            /* Bits per pixel (8, 24, 32) */
			public byte desc;           /* beskrivningsbyte */
		};

		public static Image GetImage(Stream stream)
		{
			Bitmap targaBitmap = null;
			// Reads datas from a stream
			try
			{
				TargaHeader header;
				BinaryReader reader = new BinaryReader(stream);

				header.id_len = reader.ReadByte();
				header.cmap_type = reader.ReadByte();
				header.image_type = reader.ReadByte();
				header.cmap_start = reader.ReadUInt16();
				header.cmap_num = reader.ReadUInt16();
				header.cmap_size = reader.ReadByte();
				header.horz_org = reader.ReadUInt16();
				header.vert_org = reader.ReadUInt16();
				header.width = reader.ReadUInt16();
				header.height = reader.ReadUInt16();
				header.bpp = reader.ReadByte();
				header.desc = reader.ReadByte();

				// The bitmap is always 32bpp ARGB, so each destination pixel takes 4 bytes
				// whatever the file's depth.
				targaBitmap = new Bitmap(header.width, header.height, PixelFormat.Format32bppArgb);

				int color_type;

				// Only 24bpp input passes; every other depth throws, and the catch below wraps the
				// error.
				switch (header.bpp)
				{
					case 8:
						color_type = 1;
						reader.Close();
						throw new ArgumentException("Unsupported bpp.");
					case 24:
						color_type = 3;
						break;
					case 32:
						color_type = 4;
						reader.Close();
						throw new ArgumentException("Unsupported bpp.");
					default:
						reader.Close();
						throw new ArgumentException("Unsupported bpp.");
				}

				// One source row of 24bpp data: for a width of 100 this is 300 bytes.
				byte[] data = new byte[header.width * color_type];
				Rectangle rect = new Rectangle(0, 0, targaBitmap.Width, targaBitmap.Height);
				BitmapData bitmapdata = targaBitmap.LockBits(rect, ImageLockMode.ReadWrite, targaBitmap.PixelFormat);

				IntPtr ptr = bitmapdata.Scan0;
				int size = bitmapdata.Stride * targaBitmap.Height;
				byte[] pixels = new byte[size];

				Marshal.Copy(ptr, pixels, 0, size);


				// Bit 5 of the descriptor marks a top-down image, whose rows can be written in
				// file order.
				if ((header.desc & 0x20) != 0)
				{
					int row = 0;

					for (int i = 0; i < header.height; i++)
					{
						data = reader.ReadBytes(header.width * color_type);
						int temp = 0;

						for (int j = 0; j < header.width; j++)
						{
							pixels[row++] = data[temp++];
							pixels[row++] = data[temp++];
							pixels[row++] = data[temp++];
							pixels[row++] = (byte)(255);
						}
					}
				}
				else
				{
					int row = 0;

					for (int i = 0; i < header.height; i++)
					{
						data = reader.ReadBytes(header.width * color_type);
						// Bottom-up file: source row i lands on bitmap row height-1-i, e.g. for
						// height 10 row 0 goes to row 9.
						row = ((header.height - i) - 1) * bitmapdata.Stride;
						int temp = 0;

						for (int j = 0; j < header.width; j++)
						{
							pixels[row++] = data[temp++];
							pixels[row++] = data[temp++];
							pixels[row++] = data[temp++];
							pixels[row++] = (byte)255;
						}
					}
				}

				reader.Close();
				Marshal.Copy(pixels, 0, ptr, size);
				targaBitmap.UnlockBits(bitmapdata);
				// The colour of the top-left pixel becomes fully transparent throughout the image.
				targaBitmap.MakeTransparent(targaBitmap.GetPixel(0, 0));
			}
			catch (Exception e)
			{
				// Close the stream if an error occurs
				stream.Close();
				throw new ArgumentException("Targa.GetImage: Error reading image.", e);
			}

			return targaBitmap;
		}
	}
}
