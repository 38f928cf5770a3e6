/*
 * Resizes a message frame to fit its text, and runs in edit mode as well as at play time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign
{
    [ExecuteInEditMode]
    public class TextFrameExpander : MonoBehaviour
    {
        public Text Message;
        public GameObject Frame;

        private float defaultFrameSize_x = 54.0f;
        private float defaultFrameSize_y = 41.0f;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Empty text is skipped, so the frame keeps whatever size it last had.
            if (Message.text.Length > 0)
            {
                this.AdjustFrame();
            }
        }

        /// <summary>
        /// Text of up to 10 characters gets its preferred width plus 54 and a height of 41. Eleven
        /// or more characters get a fixed width of 321.0524 and a height of 82. For example, 12
        /// characters give a frame of 321.0524 by 82, whatever the text's width.
        /// </summary>
        public void AdjustFrame()
        {
            int textLength = Message.text.Length;

            float frameSizeX = 0.0f;
            float frameSizeY = 0.0f;

            float maxWidthFrameSize = 321.0524f;

            if (textLength < 11)
            {
                frameSizeX = Message.preferredWidth + this.defaultFrameSize_x;
                frameSizeY = this.defaultFrameSize_y;
            }
            else if (textLength > 10)
            {
                frameSizeX = maxWidthFrameSize;
                //一行分の高さが足りないフレームサイズの高さを補完
                frameSizeY = this.defaultFrameSize_y * 2;
            }

            Frame.GetComponent<RectTransform>().sizeDelta = new Vector2(frameSizeX, frameSizeY);
        }
    }
}
