// Namespaces that the scripts name in using lines and that hold nothing here.
namespace Core.Savers
{
}

namespace Evrario.Kounter
{
}
