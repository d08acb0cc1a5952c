/*
 * Enumerates four modes whose values run 0 to 3 in declaration order.
 */
using System;

namespace Callevio.Cache.Client.Enum
{
    public enum RAIM
    {
        Mode0       = 0,
        Mode1       = 1,
        Mode5       = 2,
        Mode5Plus   = 3,
    }
}
