/*
 * Tallies finger counts across pushed samples and decides from their percentages whether a gesture
 * counts as three-finger.
 */
namespace KTPenEngine
{
    public class MoveNumEngine
    {
     
        private int m_threeCount = 0;
        private int m_twoCount = 0;
        private int m_total = 0;
        public void Clear()
        {
            m_total = 0; 
            m_threeCount = 0;
            m_twoCount = 0;
        }

        public void Push(int num)
        {
            m_total += 1;
            if (num >= 3)
                m_threeCount += 1;
            else if (num >= 2)
                m_twoCount += 1;
        }

        public bool IsThreeTouch(int threePercent = 10, bool countTwos = false, int twoPercent = 80)
        {
            // Uses integer cross-multiplied percentages, so 2 threes out of 20 samples meets 10%.
            // With no pushes both sides are 0, and the method returns true.
            if (m_threeCount * 100 >= m_total * threePercent)
                return true;

            if (countTwos && m_threeCount > 0 && m_twoCount * 100 >= m_total * twoPercent)
                return true;

            return false;
        }
    }
}
