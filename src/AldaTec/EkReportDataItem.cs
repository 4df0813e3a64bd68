using System.ComponentModel.Design;
using BraviTo;

namespace AldaTec
{
}
