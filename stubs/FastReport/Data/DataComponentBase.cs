// Stand-in for FastReport's data component base class (not the vendor's code): named as a parameter type only.
namespace FastReport.Data
{
    public abstract class DataComponentBase
    {
    }
}
