using System.Collections.Generic;
using System.Text;

namespace SoulsGame
{
    public partial class Save_WorldPos
    {

    }
}
