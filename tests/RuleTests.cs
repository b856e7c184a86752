/*
 * Checks LyricManager's parsing and storage directly, and the search and lyric-page paths for
 * empty, missing and failing input, on the same per-test setup as the job tests.
 */
using System.Linq;
using Xunit;

namespace Winplayer.Tests
{
    // The rules and error paths that the jobs rest on.
    public class RuleTests : PhoneTest
    {
        [Fact]
        public void AnalysisLyricReadsTimeTagsInHundredths()
        {
            LyricManager.AnalysisLyric("[ti:T]\n[01:02.34][00:00.5]两次\r\n[al:x]\n[00:03]b", out var rows);
            // Each time tag makes its own row in tag order: [01:02.34] is 62.34 s, 6234
            // hundredths; [00:00.5] reads .5 as 50; [00:03] without a fraction is 300; ti and al
            // give no row.
            Assert.Equal(new[] { "6234 两次", "50 两次", "300 b" }, rows.Select(r => r.time + " " + r.Content));
        }

        [Fact]
        public void DealWithXmlStringListsEveryHitOrNone()
        {
            var hits = LyricManager.DealWithXmlString("<result><lrc id=\"1\" title=\"A\" artist=\"B\"/><lrc id=\"2\" title=\"C\" artist=\"\"/></result>");
            Assert.Equal(new[] { "1 A B", "2 C " }, hits.Select(h => h.LrcID + " " + h.Title + " " + h.Artist));
            Assert.Empty(LyricManager.DealWithXmlString("<result />"));
        }

        [Fact]
        public void LyricsAreStoredPerSongName()
        {
            LyricManager.StoreLyric("a long first lyric", "歌一");
            // The shorter second lyric must fully replace the longer first one.
            LyricManager.StoreLyric("一", "歌一");
            LyricManager.StoreLyric("二", "歌二");
            Assert.Equal("一 二", LyricManager.GetStoredLyric("歌一") + " " + LyricManager.GetStoredLyric("歌二"));
            Assert.False(LyricManager.IsLyricExsit("歌三"));
        }

        [Fact]
        public void EmptySearchShowsAllAndTheHintReturns()
        {
            Launch();
            Do("tap 列表", "tap 搜索", "type searchbox ", "enter searchbox");
            Assert.Equal(4, System.Text.RegularExpressions.Regex.Matches(Show, "Title=").Count);
            Assert.Contains("searchbox: Search\n", Show);
        }

        [Fact]
        public void NextAtTheLastReplaysTheSong()
        {
            Launch("playSong=4");
            // Next on the last song replays it rather than wrapping to the first.
            Do("tap 下一首");
            Assert.Equal("Dawn", Active.Name);
        }

        [Fact]
        public void LyricSearchSaysWhatIsMissingAndCancelGoesBack()
        {
            Launch("playSong=2");
            WaitFor("Index was out of range");
            Do("tap 歌词", "type titlebox ", "tap 搜索", "tap 同步");
            LyricManager.Server = FreeAddress();
            Do("type titlebox 晨光", "tap 搜索");
            WaitFor("貌似");
            Do("tap 取消");
            // Empty title, sync with no choice and an unreachable server each leave one message,
            // in that order, and cancel returns to the play page with its launch query.
            Assert.EndsWith("标题不能为空！\n[MessageBox] 选择一个歌词文件...\n[MessageBox] 貌似你的网络不给力...\n-> /PlayPage.xaml?playSong=2\n", Output.ToString());
        }
    }
}
