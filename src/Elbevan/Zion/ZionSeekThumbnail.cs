/*
 * Shows one cell of a thumbnail atlas by setting the material's texture offset and scale.
 * thumbsPerRow and totalRows set the cell size, so they must be set before Set is called.
 * Assigning an atlas resets the view to the top-left cell.
 */
using UnityEngine;


namespace Elbevan.Zion
{
	public class ZionSeekThumbnail : MonoBehaviour
	{
		public float seekPercentValue;

		private Texture blankThumbnailTex;
		private bool firstThumbnailAtlasSet = true;
		private int _thumbsPerRow;
		private int _totalRows;
		private float _width;
		private float _height;

		#region accessors
		public Texture thumbnailAtlas
		{
			set
			{
				Material material = this.gameObject.GetComponent<Renderer>().material;
				if(firstThumbnailAtlasSet)
				{
					// The material's starting texture is kept on the first assignment and reused
					// whenever a null atlas is passed.
					blankThumbnailTex = material.mainTexture;
					firstThumbnailAtlasSet = false;
				}

				material.mainTexture = value ?? blankThumbnailTex;
				material.mainTextureOffset = new Vector2(0.0f, 0.0f);
				material.mainTextureScale = new Vector2(1.0f, 1.0f);
				Set(0, 0);
			}
		}

		public int thumbsPerRow
		{
			set
			{
				_thumbsPerRow = value;
				_width = 1.0f / _thumbsPerRow;
			}
		}

		public int totalRows
		{
			set
			{
				_totalRows = value;
				_height = 1.0f / _totalRows;
			}
		}
		#endregion
		
		public void Set(int xIndex, int yIndex)
		{
			//bounds lower left is (0,0), upper right is (1,1)
			float xPos = xIndex * _width;
			// Rows count from the top, but texture space starts at the bottom: with 4 rows, row 0
			// gets a y offset of 1 - 0.25 = 0.75.
			float yPos = 1.0f - ((yIndex + 1) * _height);
			this.gameObject.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(xPos, yPos);
			this.gameObject.GetComponent<Renderer>().material.mainTextureScale = new Vector2(_width, _height);

		}
	}
}
