/*
 * Fixed-size circular buffer of MessageBase references. Push writes at m_endIndex and Pop reads at
 * m_currentIndex, and each advances its index modulo the length. The _lock variants do the same
 * work under a lock on the message array, while the plain variants take no lock and so suit only
 * callers that already serialize access. One slot is always kept empty so that equal indices mean
 * empty, which limits capacity to length - 1 messages.
 */
namespace Prilerel.Messaging
{
    public class MessageQueue
    {
        //----------------------------------------------------
        public MessageQueue( int length )
        {
            // With length 1, (0 + 1) % 1 is 0, which equals the read index, so every push is
            // refused. With length 0 the modulo throws DivideByZeroException on push.
            m_messages = new MessageBase[length];
            m_length = length;
            m_currentIndex = 0;
            m_endIndex = 0;
        }
        //----------------------------------------------------
        public bool PushMessage_lock( ref MessageBase msg )
        {
            lock( m_messages )
            {
                //is there still space in the buffer ?
                if( (m_endIndex + 1) % m_length != m_currentIndex )
                {
                    // Example with length 4: both indices start at 0 and three pushes move
                    // m_endIndex to 3. A fourth push finds (3 + 1) % 4 == 0 == m_currentIndex and
                    // returns false.
                    m_messages[m_endIndex] = msg;

                    ++m_endIndex;
                    m_endIndex %= m_length;

                    return true;
                }
                else
                    return false;
            }//lock
        }
    
        //----------------------------------------------------
        public bool PopMessage_lock( ref MessageBase msg )
        {
            lock( m_messages )
            {
                //is there a message available ?
                if( m_currentIndex != m_endIndex ) 
                {
                    msg = m_messages[m_currentIndex];

                    ++m_currentIndex;
                    m_currentIndex %= m_length;

                    // Once the last message is taken, both indices go back to 0, so later pushes
                    // start again at the front of the array.
                    if( m_currentIndex == m_endIndex )
                    {
                        m_currentIndex = 0;
                        m_endIndex = 0;
                    }
                    return true;
                }
                else
                    return false;
            }
        }

        //----------------------------------------------------
        public bool PushMessage( ref MessageBase msg ) 
        {
            //is there still space in the buffer ?
            if( (m_endIndex + 1) % m_length != m_currentIndex )
        {
                m_messages[m_endIndex] = msg;

                ++m_endIndex;
                m_endIndex %= m_length;

                return true;
            }
            else
                return false;

        }

        //----------------------------------------------------
        public bool PopMessage( ref MessageBase msg )
        {
            //is there a message available ?
            if( m_currentIndex != m_endIndex )
            {
                msg = m_messages[m_currentIndex];
                
                ++m_currentIndex;
                m_currentIndex %= m_length;

                // Same reset to 0 as the locked variant once the buffer drains.
                if( m_currentIndex == m_endIndex )
                {
                    m_currentIndex = 0;
                    m_endIndex = 0;
                }
                return true;
            }
            else
                return false;
        }

        //----------------------------------------------------
        MessageBase[] m_messages;
        int m_currentIndex;
        int m_endIndex;
        int m_length;
    }
}
