/*
 * Points DownloadData's static server address at a loopback port expected to be closed. List calls
 * must then return null, and string calls must return one non-empty error text. The address is
 * static and shared, so it is put back in finally.
 */
using prilerel.repository;
using Xunit;

public class DownloadDataTests
{
    [Fact]
    public void With_no_server_a_list_call_gives_null_and_a_string_call_the_errors_message()
    {
        var saved = DownloadData.server;
        DownloadData.server = "http://127.0.0.1:1/";
        try
        {
            var data = new DownloadData();
            Assert.Null(data.get_followers("1"));
            Assert.Null(data.get_comment(10));
            var answer = data.like_post("1", "10");
            Assert.False(string.IsNullOrEmpty(answer));
            Assert.NotEqual("crowned", answer);
            Assert.Equal(answer, data.follow("1", "3"));
        }
        finally
        {
            DownloadData.server = saved;
        }
    }
}
