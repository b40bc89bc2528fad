/*
 * Declares an empty internal class named RealData in the CMS namespace.
 */
using CMS;


namespace CMS
{
    class RealData
    {

    }
}
