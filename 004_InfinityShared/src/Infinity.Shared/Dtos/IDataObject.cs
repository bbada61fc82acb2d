/*
 * Contract for named data objects that copy to and from ICommand, check commands for errors and
 * expose cached reflected property info.
 */
using Infinity.Shared.Dtos;

using System.Reflection;
namespace Infinity.Shared.Dtos;
public interface IDataObject : INamed
{
    string Id { get; set; }

    bool IsManual { get; set; }

    object Meta { get; set; }

    void To(ICommand command);
    void From(ICommand command);

    void PrecalculateReflection();

    void EqualizeCommand(ICommand command);
    bool ErrorCheck(ICommand command);

    PropertyInfo[] GetPropertyInfo();


}
