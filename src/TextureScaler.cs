/*
 * Resamples a Texture2D to width by height in place: all source pixels are read first, each
 * destination texel is computed from them, then the texture is reinitialized as RGBA32 and the new
 * pixels are written and applied.
 */
using UnityEngine;

public class TextureScaler {
	// Resizes the texture in place: Point takes the nearest texel, the other modes blend the four
	// texels around each sample.
	public static void scale(Texture2D tex, int width, int height, bool mipmap, bool makeNoLongerReadable, FilterMode mode) {
		Color[] src = tex.GetPixels();
		int sw = tex.width;
		int sh = tex.height;
		Color[] dst = new Color[width * height];
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				// Texel centres line up: shrinking 4 to 2 samples source 0.5 and 2.5, and the
				// clamp keeps edge samples inside when growing.
				float u = Mathf.Clamp((x + 0.5f) * sw / width - 0.5f, 0, sw - 1);
				float v = Mathf.Clamp((y + 0.5f) * sh / height - 0.5f, 0, sh - 1);
				if (mode == FilterMode.Point) {
					dst[x + y * width] = src[Mathf.RoundToInt(u) + Mathf.RoundToInt(v) * sw];
					continue;
				}
				int x0 = (int)u, y0 = (int)v;
				// On the last row or column both neighbours are the same texel.
				int x1 = Mathf.Min(x0 + 1, sw - 1), y1 = Mathf.Min(y0 + 1, sh - 1);
				Color bottom = Mix(src[x0 + y0 * sw], src[x1 + y0 * sw], u - x0);
				Color top = Mix(src[x0 + y1 * sw], src[x1 + y1 * sw], u - x0);
				dst[x + y * width] = Mix(bottom, top, v - y0);
			}
		}
		tex.Reinitialize(width, height, TextureFormat.RGBA32, mipmap);
		tex.SetPixels(dst);
		tex.Apply(mipmap, makeNoLongerReadable);
	}

	static Color Mix(Color a, Color b, float t) {
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}
}
