using System.Windows.Forms;
using Aoc.Core;
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
}
