// Stands in for the Unity engine: the rest of Texture2D (formats, reading pixels, packing an atlas).
using System;

namespace UnityEngine
{
	public enum TextureFormat { DXT5 = 12 }

	public partial class Texture2D : Texture
	{
		// The pixels are made when first needed, so a large texture that is packed at once stays small.
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }
		Color32[] px => m_pixels ??= new Color32[width * height];

		public Color[] GetPixels() => Array.ConvertAll(px, c => (Color)c);

		// Shelf-packs the textures into this one, resized to the smallest square power of two that holds them,
		// scaling them down by halves when even maximumAtlasSize is too small; returns each one's UV rect.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
		{
			int n = textures.Length;
			int[] order = new int[n], x = new int[n], y = new int[n], w = new int[n], h = new int[n];
			for (int i = 0; i < n; i++) order[i] = i;
			Array.Sort(order, (a, b) => (textures[b] ? textures[b].height : 0).CompareTo(textures[a] ? textures[a].height : 0));
			for (float s = 1f; ; s *= 0.5f)
				for (int size = 1; size <= maximumAtlasSize; size *= 2)
				{
					int cx = 0, cy = 0, row = 0;
					bool fits = true;
					foreach (int i in order)
					{
						w[i] = textures[i] ? Math.Max(1, (int)(textures[i].width * s)) : 0;
						h[i] = textures[i] ? Math.Max(1, (int)(textures[i].height * s)) : 0;
						if (w[i] == 0) continue;
						if (cx + w[i] > size) { cx = 0; cy += row + padding; row = 0; }
						if (cx + w[i] > size || cy + h[i] > size) { fits = false; break; }
						x[i] = cx; y[i] = cy;
						cx += w[i] + padding;
						row = Math.Max(row, h[i]);
					}
					if (!fits) continue;
					width = height = size;
					m_pixels = new Color32[size * size];
					Rect[] r = new Rect[n];
					for (int i = 0; i < n; i++)
					{
						if (w[i] == 0) continue;
						Texture2D t = textures[i];
						Color32[] src = t.px;
						for (int j = 0; j < h[i]; j++)
							for (int k = 0; k < w[i]; k++)
								m_pixels[(y[i] + j) * size + x[i] + k] = src[j * t.height / h[i] * t.width + k * t.width / w[i]];
						r[i] = new Rect((float)x[i] / size, (float)y[i] / size, (float)w[i] / size, (float)h[i] / size);
					}
					return r;
				}
		}
	}
}
