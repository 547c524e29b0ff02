/*
 * Pairs one saved nut slot's state with its type. NutType.Invalid marks a free slot, which is not
 * written.
 */
using UnityEngine;

public class NutInstance : IJSONWriteable, IJSONReadable
{
    public NutData    data;
    public NutType    type;

    public NutInstance()
    {
        // The data object is created once and reused each time the slot is filled.
        data = new NutData();
        type = NutType.Invalid;
    }

    public bool ShouldWriteJSON()
    {
        return (type != NutType.Invalid);
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("data", data);
        writer.KeyValue("type", type, NutType.Invalid);
    }

    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("data", data)) return false;
        if (!reader.KeyValue("type", out type, NutType.Invalid)) return false;
        return true;
    }
}
