using System.Collections.Generic;
using Selvofen.Paint.Core;
using Xunit;

public class JsonHelperTests
{
    public class Item { public string Name { get; set; } public int Size { get; set; } }

    [Fact]
    public void SerializesAndDeserializesObjectsListsAndAnonymousTypes()
    {
        string json = JsonHelper.SerializeObject(new Item { Name = "pen", Size = 3 });
        Assert.Equal("{\"Name\":\"pen\",\"Size\":3}", json);
        Assert.Equal(3, JsonHelper.DeserializeJsonToObject<Item>(json).Size);
        Assert.Null(JsonHelper.DeserializeJsonToObject<Item>("null"));
        List<Item> list = JsonHelper.DeserializeJsonToList<Item>("[{\"Name\":\"a\"},{\"Name\":\"b\"}]");
        Assert.Equal(new[] { "a", "b" }, list.ConvertAll(i => i.Name));
        Assert.Null(JsonHelper.DeserializeJsonToList<Item>("null"));
        var anonymous = JsonHelper.DeserializeAnonymousType("{\"status\":1}", new { status = 0 });
        Assert.Equal(1, anonymous.status);
    }
}
