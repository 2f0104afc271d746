using LansaLix;
using System.Collections.Generic;
using UnityEngine;

public abstract class OptionsFilter : Filter
{
    // Represents how to display an option in a filter UI. Can either be a label OR a piece of art.
    public struct OptionDisplay
    {
        /// <summary>
        /// Text options keep sprite null; icon options keep label empty.
        /// </summary>
        public string label;             // For string-based options
        public Sprite sprite;            // For icon-based options
        public string tooltipContent;    // Tooltip to display
        public int value;                // The value we will filter against (the index in the options list)
        public Color color;              // The color to show when the option is active
        public Color darkColor;          // The color to turn the option to when "locked"

        // Used for text options
        public OptionDisplay(string label,
                            string tooltipContent = "",
                            int value = 0)
        {
            this.label = label;
            this.sprite = null;
            this.tooltipContent = tooltipContent;
            this.value = value;
            this.color = new Color(0.9333f, 0.8235f, 0.2039f, 1f);
            this.darkColor = new Color(0.2745f, 0.145f, 0.098f, 1f);
        }

        // Used for icon options
        public OptionDisplay(Sprite sprite,
                            Color color,
                            Color darkColor,
                            string tooltipContent = "",
                            int value = 0)
        {
            this.label = string.Empty;
            this.sprite = sprite;
            this.tooltipContent = tooltipContent;
            this.value = value;
            this.color = color;
            this.darkColor = darkColor;
        }
    }

    public int OptionIndex { get; set; }

    public abstract List<OptionDisplay> GetOptions();

    /// <summary>
    /// Offset shifts the index before lookup; e.g. OptionIndex 1 with offset 1 reads options[0].
    /// Out-of-range indices give default instead of throwing.
    /// </summary>
    protected T GetCurrentValue<T>(List<T> options, int offset = 0)
    {
        int i = OptionIndex - offset;
        if (!CoreUtil.INRANGE(i, 0, options.Count - 1))
            return default;

        return options[i];
    }
}
