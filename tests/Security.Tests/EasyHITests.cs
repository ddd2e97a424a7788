using System;
using EasyHI;
using Xunit;

public class EasyHITests
{
    [Fact]
    public void AmtVersion_ParsesFullAndShortFormsAndOrdersByMajorThenMinor()
    {
        // Only major and minor are kept, so "11.8.50.3425" prints as 11.8 and equals 11.8.
        AmtVersion full = "11.8.50.3425";
        AmtVersion shortForm = new AmtVersion("11.7");

        Assert.Equal("11.8", full.ToString());
        Assert.True(full > shortForm);
        Assert.True(new AmtVersion(12, 0) > full);
        // Minor is compared as a number: 11.7 is below 11.10.
        Assert.True(shortForm < new AmtVersion(11, 10));
        Assert.Equal(new AmtVersion(11, 8), full);
        // An empty string converts to null instead of throwing.
        Assert.Null((AmtVersion)"");
        Assert.Throws<Exception>(() => { AmtVersion v = "eleven"; });
    }
}
