/*
 * Tests the comments page of a checkpoint: choosing a nickname, posting, comment alerts and the
 * refusals. OnCommentsPage seeds a checkpoint 1 km north with CheckpointTests.Seed, opens it and
 * then its comments page, and returns the phone it was given for the caller to dispose.
 */
using System.Linq;
using Talsalia.UI;
using TalsaliaHost;
using TalsaliaServer;
using Xunit;

public class CommentTests
{
    /// <summary>A registered phone on the comments page of a checkpoint near it.</summary>
    static (TestPhone phone, Checkpoint k) OnCommentsPage(TestPhone phone)
    {
        var k = CheckpointTests.Seed(phone, "Laser ved Shell");
        CheckpointTests.Open(phone, "Laser ved Shell");
        phone.Tap("message.png");
        phone.WaitFor("Write comment");
        return (phone, k);
    }

    [Fact]
    public void ChooseANicknameThenWriteACommentAndTurnCommentAlertsOnAndOff()
    {
        var (phone, k) = OnCommentsPage(new TestPhone().RegisterAndLogIn());
        // A deconstructed tuple cannot be declared with using, so the phone is disposed through
        // this variable.
        using var _ = phone;
        phone.WaitFor("row: No comments yet");

        phone.Tap("Write comment");
        phone.Type("Your nickname will be public", "KariN");
        phone.Tap("I know the rules");
        // Until a nickname exists, Write comment leads to the nickname page; afterwards the same
        // tap asks for the comment.
        phone.WaitForReport("alert: Your nickname has been registered.");
        phone.Tap("Write comment");
        phone.Answer("Enter a comment", "Står der fortsatt");
        phone.WaitForReport("alert: Your comment has been posted.");
        phone.WaitFor("row: Skrevet av deg selv • ");
        // The distance reads 1.0 km because Seed defaults to 1 km north.
        phone.WaitFor("| Står der fortsatt | Du var 1.0 km unna kontrollen");

        // The same image toggles the watch, so the second tap removes the watcher that the first
        // tap added.
        phone.Tap("bell_on.png");
        phone.WaitForReport("alert: You will now get notifications about new comments");
        Assert.Single(k.CommentWatchers);
        phone.Tap("bell_on.png");
        phone.WaitForReport("alert: You will no longer get notifications");
        Assert.Empty(k.CommentWatchers);

        phone.Host.Do("back");                          // the checkpoint page's arrow follows the compass again
        var page = phone.Host.Platform.Run(() => (VisKontrollUI)Screen.TopPage());
        // The rotation is read before the GPS change, so the wait can see it move.
        double arrow = phone.Host.Platform.Run(() => page.headingArrow.Rotation);
        Assert.Null(phone.Host.Do("gps 59.9139 10.76"));   // the phone turns east
        phone.WaitUntil(_ => phone.Host.Platform.Run(() => page.headingArrow.Rotation) != arrow, "the arrow turned");
    }

    [Fact]
    public void NicknamePageRefusesShortNicknamesOtherLettersAndOneAnotherUserHas()
    {
        var (phone, _) = OnCommentsPage(new TestPhone().RegisterAndLogIn());
        using var __ = phone;
        // Another user already holds KariN, so the later karin is refused, which shows that the
        // comparison ignores case.
        lock (phone.Server.State.Lock) phone.Server.State.Users.Add(new User { Id = 99, Phone = "49999999", CountryCode = "47", Nick = "KariN" });

        phone.Tap("Write comment");
        phone.Type("Your nickname will be public", "K");
        phone.Tap("I know the rules");
        phone.WaitForReport("alert: The nickname is too short.");
        phone.Type("Your nickname will be public", "Kåre");
        phone.Tap("I know the rules");
        phone.WaitForReport("alert: The nickname may only contain the letters a–z and digits.");
        phone.Type("Your nickname will be public", "karin");
        phone.Tap("I know the rules");
        phone.WaitForReport("alert: That nickname is already taken.");

        phone.WaitFor("Choose a nickname");
        Assert.Equal("", phone.Server.State.FindUser("41234567").Nick);
    }

    [Fact]
    public void CommentsThatAreTooShortFromTooFarAwayOrByABannedUserAreNotPosted()
    {
        using var first = new TestPhone().RegisterAndLogIn();
        var user = first.Server.State.FindUser("41234567");
        // A nickname on the server lets the second phone, which shares these settings, skip the
        // nickname page.
        lock (first.Server.State.Lock) user.Nick = "KariN";
        var (phone, k) = OnCommentsPage(new TestPhone(server: first.Server, settingsDir: first.SettingsDir));

        phone.Tap("Write comment");
        // Too short to post; no alert is awaited, and the final asserts show that nothing was
        // stored.
        phone.Answer("Enter a comment", "Hei");
        // About 3.5 degrees north, roughly 390 km from the checkpoint.
        Assert.Null(phone.Host.Do("gps 63.4305 10.3951"));
        phone.Tap("Write comment");
        phone.Answer("Enter a comment", "Skriver fra Trondheim");
        phone.WaitForReport("alert: You are too far from the checkpoint to comment on it.");

        Assert.Null(phone.Host.Do("gps 59.9139 10.7522"));
        // Back at the start position, so the ban is the only reason left for a refusal.
        lock (phone.Server.State.Lock) user.CommentBanned = true;
        phone.Tap("Write comment");
        phone.Answer("Enter a comment", "Står der fortsatt");
        phone.WaitForReport("alert: You are banned from commenting.");

        Assert.Empty(k.Comments);
        Assert.DoesNotContain(phone.Reports(), r => r.Contains("posted"));
    }
}
