/*
 * Read-only contract pairing calories eaten with a date value.
 */
using System;

namespace NetLib
{
    public interface IFoodIntakeResults
    {
        double CaloriesEaten { get; }
        DateTime Date { get; }
    }
}
