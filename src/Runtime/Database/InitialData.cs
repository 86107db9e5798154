/*
 * Declares an empty class with no fields or behavior.
 */
namespace alrilix.core
{
    public class InitialData
    {
    }
}
