// Stand-in for the publisher's server: the text of the sample books, written into the data folder on first
// start (books/*.txt). A line "# Title {#id}" starts a chapter, id being its persistent document id (the same in
// every version of the title); blank lines separate paragraphs.
namespace PublisherServer
{
    static class SampleBooks
    {
        public const string LighthouseFirst =
@"# The Keeper {#keeper}

Every evening at dusk Ada climbed the hundred and twelve steps of the lighthouse and lit the lamp.

She kept a logbook of ships, of weather and of the gulls that nested under the gallery.

# The Storm {#storm}

In November a storm came from the west. The sea rose over the rocks and the windows shook.

A fishing boat, the Marigold, lost its way in the rain, and Ada turned the great lens by hand all night.

# The Logbook {#logbook}

At dawn the Marigold was safe in the harbour. Ada wrote one line in the logbook: the light held.
";

        public const string LighthouseSecond =
@"# The Keeper {#keeper}

Every evening at dusk Ada climbed the one hundred and twelve steps of the lighthouse and lit the lamp.

She kept a logbook of ships, of weather, of tides and of the gulls that nested under the gallery.

# The Storm {#storm}

In November a storm came from the west. The sea rose over the rocks and the windows shook.

A fishing boat, the Marigold, lost its way in the rain, and Ada turned the great lens by hand all night.

# The Logbook {#logbook}

At dawn the Marigold was safe in the harbour. Ada wrote one line in the logbook: the light held.

# Epilogue {#epilogue}

Years later the light was automated, but the logbook stayed on its shelf in the lamp room.
";

        public const string Almanac =
@"# Spring {#spring}

Sow peas and broad beans as soon as the soil can be worked. Prune roses before the buds break.

# Summer {#summer}

Water tomatoes at the roots in the morning. Pinch out the side shoots every week.

# Autumn {#autumn}

Plant garlic and spring bulbs. Rake fallen leaves into a cage to make leaf mould.

# Winter {#winter}

Clean and sharpen tools. Order seeds and plan the beds for the coming year.
";
    }
}
