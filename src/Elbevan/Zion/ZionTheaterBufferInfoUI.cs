/*
 * Unity component that shows or hides its game object and writes buffer status into an optional
 * TextMesh.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion
{
	public class ZionTheaterBufferInfoUI : MonoBehaviour
	{
        public TextMesh bufferInfoText;

        public void Show(bool isShown)
        {
            gameObject.SetActive(isShown);
            
        }

        public void SetBufferInfo(string info)
        {
            // Does nothing when no TextMesh is assigned.
            if (bufferInfoText)
            {
                bufferInfoText.text = info;
            }
        }

        void Start()
		{

		}

		void Update()
		{

		}

		void OnEnable()
		{
        }
    }
}
