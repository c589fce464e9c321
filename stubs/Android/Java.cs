// Stands in for the Java types of Xamarin.Android (Mono.Android): the base of Java-side objects and java.util.Date.
namespace Java.Lang
{
    /// <summary>
    /// A Java-side object; here there is no Java peer to release.
    /// </summary>
    public class Object : System.IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date(int year, int month, int date, int hrs, int min)
        {
        }
    }
}
