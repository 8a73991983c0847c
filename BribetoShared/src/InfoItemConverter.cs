/*
 * Makes Json.NET create each InfoMenu as an instance of TItem, which must derive from InfoMenu and
 * have a parameterless constructor.
 */
using System;
using Newtonsoft.Json.Converters;

namespace Bribeto.Shared;

public class InfoItemConverter<TItem> : CustomCreationConverter<InfoMenu>
{
    public override InfoMenu Create(Type objectType)
    {
        return (InfoMenu)Activator.CreateInstance(typeof(TItem));
    }
}
