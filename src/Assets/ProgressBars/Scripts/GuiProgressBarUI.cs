/*
 * A progress bar whose Value, from 0 to 1, sets the fill of its bar's Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.ProgressBars.Scripts
{
    public class GuiProgressBarUI : MonoBehaviour
    {
        private float value;

        public float Value
        {
            get { return value; }
            set
            {
                this.value = value;
                GetComponent<Image>().fillAmount = value;
            }
        }
    }
}
