namespace KTPenEngine
{
    public class MoveNumEngine
    {
     
        private int m_num3 = 0;
        private int m_num2 = 0;
        private int m_total = 0;
        public void cleardata()
        {
            m_total = 0; 
            m_num3 = 0;
            m_num2 = 0;
        }

        public void pushdata(int num)
        {
            m_total += 1;
            if (num >= 3)
                m_num3 += 1;
            else if (num >= 2)
                m_num2 += 1;
        }

        public bool is3(int nBL = 10 , bool bUse2Check = false ,int nBL2 = 80)
        {
            if (m_num3 * 100 >= m_total * nBL)
                return true;

            if (bUse2Check && m_num3 > 0 && m_num2 * 100 >= m_total * nBL2)
                return true;

            return false;
        }
    }
}
