public class VoteTotals
{
}
