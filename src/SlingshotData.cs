/*
 * Holds the saved part of the slingshot: its draw state, the nut on the sling and the next one,
 * one NutInstance per nut slot, the nut type generator, the draw velocity and recoil timer, and the
 * outfit picked from the theme. Slingshot reads and changes these fields every frame, and the whole
 * object goes to and from JSON so a game can resume with the same nuts and the same sequence.
 */

public class SlingshotData : IJSONWriteable, IJSONReadable
{
    /// <summary>
    /// Sizes the instances array and bounds the nuts that can be live at once, the one on the sling
    /// included.
    /// </summary>
    public static int MaxNuts = 8;
    /// <summary>
    /// XORed with the run seed to give the nut generator its own stream.
    /// </summary>
    public static uint Seed = 0x5176A507;

    public SlingshotState state;
    public NutType current;
    public NutType next;
    /// <summary>
    /// Slot of the nut waiting on the sling, or -1 once it has been fired.
    /// </summary>
    public int currentIndex;
    public NutInstance[] instances;

    /// <summary>
    /// Indexes the mode's nut table, so it is sized for every nut type.
    /// </summary>
    public QuasiRandomInt nutGenerator;

    /// <summary>
    /// Seconds left before the next nut is loaded.
    /// </summary>
    public float recoil;
    /// <summary>
    /// Launch speed while drawing, and the band's return while firing.
    /// </summary>
    public float velocity;

    /// <summary>
    /// Theme outfit indices, kept so a reload shows the same outfit; -1 is none.
    /// </summary>
    public int outfitHat;
    public int outfitScarf;
    public int outfitGoggles;

    public SlingshotData()
    {
        state = SlingshotState.Idle;
        current = NutType.Acorn;
        next = NutType.Acorn;
        currentIndex = -1;

        // Every slot gets an object up front, so reading can fill them in place.
        instances = new NutInstance[MaxNuts];
        for (int i = 0; i < MaxNuts; ++i)
        {
            instances[i] = new NutInstance();
        }

        nutGenerator = new QuasiRandomInt((int)NutType.Count, 0.2f);

        outfitHat = -1;
        outfitScarf = -1;
        outfitGoggles = -1;
    }

    public bool ShouldWriteJSON()
    {
        return true;
    }

    /// <summary>
    /// The keys and defaults here must match ReadJSON's one for one.
    /// </summary>
    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("instances", instances);
        writer.KeyValue("state", state, SlingshotState.Idle);
        writer.KeyValue("current", current, NutType.Acorn);
        writer.KeyValue("next", next, NutType.Acorn);
        writer.KeyValue("currentIndex", currentIndex, -1);
        writer.KeyValue("recoil", recoil, 0.0f);
        writer.KeyValue("velocity", velocity, 0.0f);
        writer.KeyValue("outfitHat", outfitHat, -1);
        writer.KeyValue("outfitScarf", outfitScarf, -1);
        writer.KeyValue("outfitGoggles", outfitGoggles, -1);
        writer.KeyValue("nutGenerator", nutGenerator);
    }

    /// <summary>
    /// Reads the keys in the order WriteJSON writes them and stops at the first one that fails.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("instances", instances)) return false;
        if (!reader.KeyValue("state", out state, SlingshotState.Idle)) return false;
        if (!reader.KeyValue("current", out current, NutType.Acorn)) return false;
        if (!reader.KeyValue("next", out next, NutType.Acorn)) return false;
        if (!reader.KeyValue("currentIndex", out currentIndex, -1)) return false;
        if (!reader.KeyValue("recoil", out recoil, 0.0f)) return false;
        if (!reader.KeyValue("velocity", out velocity, 0.0f)) return false;
        if (!reader.KeyValue("outfitHat", out outfitHat, -1)) return false;
        if (!reader.KeyValue("outfitScarf", out outfitScarf, -1)) return false;
        if (!reader.KeyValue("outfitGoggles", out outfitGoggles, -1)) return false;
        if (!reader.KeyValue("nutGenerator", nutGenerator)) return false;
        return true;
    }
}
