/*
 * Records a page number with its top and bottom positions.
 */
namespace PDF_Filer.Models
{
    public class PageInfo
    {
        public int PageNumber { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }
}
