/*
 * Holds a SellanexLayout together with an element of any type.
 */
namespace TeltaDex
{
    class WatermarkOption
    {
        public SellanexLayout Layout;
        public object Element;
    }
}
