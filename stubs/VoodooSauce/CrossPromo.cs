// Stand-in for the VoodooSauce SDK's cross-promotion model (not available here).
using System;

namespace Voodoo.Sauce.Internal.CrossPromo.Models
{
    [Serializable]
    public class GameToPromote { }
}
