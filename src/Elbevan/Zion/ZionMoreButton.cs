/*
 * Drives a round button with two looks: a playlist "See More" look that shows a count, and a "To
 * World" look that hides it. Setting buttonStyle swaps the texture, caption and count visibility
 * together. Awake hides the caption and wires the hover callbacks so the caption shows only while
 * the pointer is over the button, so the button and both labels must be assigned before Awake
 * runs.
 */
using UnityEngine;

namespace Elbevan.Zion
{
	public class ZionMoreButton : MonoBehaviour
	{
		public enum MoreButtonStyle
		{
			playlistview,
			world
		}
		
		public Texture playlistViewTex;
		public Texture worldTex;
		
		public ZionButton button;
		public TextMesh textLabel;
		public TextMesh countLabel;

		public GameObject highlightCircle;

		private MoreButtonStyle _buttonStyle;
		public MoreButtonStyle buttonStyle
		{
			get { return _buttonStyle; }
			set
			{
				_buttonStyle = value;
				var material = button.GetComponent<Renderer>().material;
				switch(_buttonStyle)
				{
					case (MoreButtonStyle.playlistview):
						material.mainTexture = playlistViewTex;
						textLabel.text = "See More";
						countLabel.GetComponent<Renderer>().enabled = true;
						break;
					case (MoreButtonStyle.world):
						material.mainTexture = worldTex;
						textLabel.text = "To World";
						countLabel.GetComponent<Renderer>().enabled = false;
						break;
				}
			}
		}

		void Awake()
		{
			HideLabel(null);
			button.onPointerEnterCallback = ShowLabel;
			// Added with += rather than assigned, so any click handler already on the button keeps
			// running, and the caption also hides on click.
			button.onPointerClickCallback += HideLabel;
			button.onPointerExitCallback = HideLabel;
		}
		
		public void SetPlaylistCount(int count)
		{
			countLabel.text = count.ToString();
		}

		public void SetHighlightColour(Color highlightColour)
		{
			// A fully transparent colour hides the highlight circle instead of tinting it.
			if(highlightColour.a > 0f)
			{
				highlightCircle.SetActive(true);
				highlightCircle.GetComponent<Renderer>().material.color = highlightColour;
			}
			else
			{
				highlightCircle.SetActive(false);
			}
		}

		private void ShowLabel(ZionButton button)
		{
			textLabel.GetComponent<Renderer>().enabled = true;
		}

		public void HideLabel(ZionButton button)
		{
			textLabel.GetComponent<Renderer>().enabled = false;
		}
	}
}
