// Stands in for the atlas SDK's in-app purchase manager: no store is reachable, so no transaction ever completes.
namespace atlas.IAP
{
    public class IAPManager
    {
        public delegate void CallbackDelegate_TransactionCompleted(string transaction);

        public static CallbackDelegate_TransactionCompleted s_transactionCompletedCallback;

        /// <summary>
        /// Nothing is bought through the stand-in, so the callback is never called.
        /// </summary>
        public static int RegisterTransactionCompletedCallback(CallbackDelegate_TransactionCompleted cb)
        {
            return 0;
        }
    }
}
