/*
 * Packs frames rendered by this camera into one large grid texture and writes it out as a PNG.
 * Grab marks the next post-render to copy the camera's target into the cell for an id, filling
 * rows from the top-left.
 */
using System.IO;
using UnityEngine;

public class SpriteCaptureRenderer : MonoBehaviour
{
	public int textureWidth;

	public int textureHeight;

	private bool grab;

	private int id;

	private int frameWidth;

	private int frameHeight;

	private int numCols;

	private int numRows;

	private Texture2D image;

	private Camera renderCamera;

	private void Awake()
	{
		this.grab = false;
		this.renderCamera = base.GetComponent<Camera>();
		RenderTexture targetTexture = this.renderCamera.targetTexture;
		this.frameWidth = targetTexture.width;
		this.frameHeight = targetTexture.height;
		// Columns and rows use integer division. For example, a 1024 by 1024 texture with 256 by
		// 256 frames gives a 4 by 4 grid.
		this.numCols = this.textureWidth / this.frameWidth;
		this.numRows = this.textureHeight / this.frameHeight;
		this.renderCamera.aspect = (float)this.frameWidth / (float)this.frameHeight;
		this.image = new Texture2D(this.textureWidth, this.textureHeight, TextureFormat.ARGB32, false);
	}

	public Camera GetCamera()
	{
		return this.renderCamera;
	}

	public void Grab(int id)
	{
		this.grab = true;
		this.id = id;
	}

	private void OnPostRender()
	{
		if (this.grab)
		{
			int row = this.id / this.numCols;
			int column = this.id % this.numCols;
			// Ids beyond the last row are dropped, but the grab request is still cleared.
			if (row < this.numRows)
			{
				// Texture rows count from the bottom, so row r lands at y = textureHeight -
				// frameHeight * (r + 1). Id 5 in a 4-column grid goes to column 1, row 1, at x 256
				// and y 512.
				this.image.ReadPixels(new Rect(0f, 0f, (float)this.frameWidth, (float)this.frameHeight), this.frameWidth * column, this.textureHeight - this.frameHeight * row - this.frameHeight);
				this.image.Apply();
			}
			this.grab = false;
		}
	}

	public void Export(string path, string name)
	{
		byte[] buffer = this.image.EncodeToPNG();
		File.WriteAllBytes(Path.Combine(path, name + ".png"), buffer);
	}
}
