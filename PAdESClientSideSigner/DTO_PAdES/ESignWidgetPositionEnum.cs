/*
 * Placement codes for the signature widget: zero is the default value, and one through four name
 * the positions.
 */
namespace PAdESClientSideSigner
{
    public enum ESignWidgetPositionEnum
    {
        DefaultValueConstant = 0,
        Bal_also_sarok = 1,
        Jobb_also_sarok = 2,
        Bal_felso_sarok = 3,
        Jobb_felso_sarok = 4
    }
}
