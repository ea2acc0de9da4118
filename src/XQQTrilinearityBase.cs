using PimsGOxlp;

namespace PimsGOalgorithm
{
    public class XQQTrilinearityBase : IXQQTrilinearity
    {
        protected string XName;
        protected IXLPVariable oXVar;
        protected string QName;
        protected IXLPVariable oQVar;
        /// <summary>
        /// Both indices start at -1 until a caller assigns them, so two instances whose indices
        /// were never set compare equal in Equals.
        /// </summary>
        protected int XIndex = -1;
        protected int QIndex = -1;

        public XQQTrilinearityBase()
        {
        
        }

        public int XVarIndex
        {
            get { return XIndex; }
            set
            {
                XIndex = value;
            }
        }
        public string XVarName
        {
            get { return XName; }
            set
            {
                XName = value;
            }
        }
        public IXLPVariable XVar
        {
            get { return oXVar; }
            set
            {
                oXVar = value;
            }
        }
        public int QVarIndex
        {
            get { return QIndex; }
            set
            {
                QIndex = value;
            }
        }
        public string QVarName
        {
            get { return QName; }
            set
            {
                QName = value;
            }
        }
        public IXLPVariable QVar
        {
            get { return oQVar; }
            set
            {
                oQVar = value;
            }
        }

        /// <summary>
        /// XORs the hash of XName with twice the hash of QName, so swapping the two names usually
        /// yields a different hash. Both names must be set before this is called.
        /// </summary>
        public override int GetHashCode()
        {
            return XName.GetHashCode() ^ 2*QName.GetHashCode();
        }

        /// <summary>
        /// Equality compares only the two indices. The names and variable objects are not compared,
        /// and any subclass instance can match.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o is XQQTrilinearityBase)
            {
                XQQTrilinearityBase other = (XQQTrilinearityBase)o;
                if (other.XVarIndex == XVarIndex && other.QVarIndex == QVarIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Renders the term with Q written twice, for example X "x" and Q "q" give "x * (q*q)".
        /// </summary>
        public override string ToString()
        {
            return XVarName + " * (" + QVarName + "*" + QVarName + ")";
        }
    }
}
