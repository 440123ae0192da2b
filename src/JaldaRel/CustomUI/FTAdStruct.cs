/*
 * Holds one advert entry as plain data: an image, its title and its target URL. ImageSlide rotates
 * through a collection of these entries.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace JaldaRel.CustomUI
{
    public class FTAdStruct
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Image Image { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Title { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string URL { get; set; }
    }
}
