using System;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Exceptions
{
   /// <summary>
   /// The base exception of all exceptions related to stores in the assembly DataStores.
   /// </summary>
   [Serializable]
   public class DatatStoreException : Exception
   {
      ///<summary>
      ///Default constructor
      ///</summary>
      public DatatStoreException() { }
      ///<summary>
      ///Constructor taking a message. 
      ///</summary>
      ///<param name="message">The exception message.</param>
      public DatatStoreException(string message) : base(message) { }
      ///<summary>
      ///Constructor taking a message and an nested exception.
      ///</summary>
      ///<param name="message">The exception message.</param>
      ///<param name="inner">An nested exception.</param>
      public DatatStoreException(string message, Exception inner) : base(message, inner) { }
      ///<summary>
      ///Constructor which implements the ISerializable contract.
      ///</summary>
      ///<param name="info">A serialization information instance.</param>
      ///<param name="context">A stream context instance.</param>
      protected DatatStoreException(SerializationInfo info, StreamingContext context) : base(info, context) { }
   }
   /// <summary>
   /// Exception to be thrown if there are problems creating action data using CheckIf.
   /// </summary>
   [Serializable]
   public class ActionExecutionException : DatatStoreException
   {
      ///<summary>
      ///Default constructor
      ///</summary>
      public ActionExecutionException() { }
      ///<summary>
      ///Constructor taking a message. 
      ///</summary>
      ///<param name="message">The exception message.</param>
      public ActionExecutionException(string message) : base(message) { }
      ///<summary>
      ///Constructor taking a message and an nested exception.
      ///</summary>
      ///<param name="message">The exception message.</param>
      ///<param name="inner">An nested exception.</param>
      public ActionExecutionException(string message, Exception inner) : base(message, inner) { }
      ///<summary>
      ///Constructor which implements the ISerializable contract.
      ///</summary>
      ///<param name="info">A serialization information instance.</param>
      ///<param name="context">A stream context instance.</param>
      protected ActionExecutionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
   }
   /// <summary>
   /// Exception to be thrown if there are problems creating the feature tree.
   /// </summary>
   [Serializable]
   public class FeatureStoreInitializationException : DatatStoreException
   {
      ///<summary>
      ///Default constructor
      ///</summary>
      public FeatureStoreInitializationException() { }
      ///<summary>
      ///Constructor taking a message. 
      ///</summary>
      ///<param name="message">The exception message.</param>
      public FeatureStoreInitializationException(string message) : base(message) { }
      ///<summary>
      ///Constructor taking a message and an nested exception.
      ///</summary>
      ///<param name="message">The exception message.</param>
      ///<param name="inner">An nested exception.</param>
      public FeatureStoreInitializationException(string message, Exception inner) : base(message, inner) { }
      ///<summary>
      ///Constructor which implements the ISerializable contract.
      ///</summary>
      ///<param name="info">A serialization information instance.</param>
      ///<param name="context">A stream context instance.</param>
      protected FeatureStoreInitializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
   }

   /// <summary>
   /// Exception to be thrown if there are problems changing feature tree properties.
   /// </summary>
   [Serializable]
   public class FeatureStoreSelectionException : DatatStoreException
   {
      ///<summary>
      ///Default constructor
      ///</summary>
      public FeatureStoreSelectionException() { }
      ///<summary>
      ///Constructor taking a message. 
      ///</summary>
      ///<param name="message">The exception message.</param>
      public FeatureStoreSelectionException(string message) : base(message) { }
      ///<summary>
      ///Constructor taking a message and an nested exception.
      ///</summary>
      ///<param name="message">The exception message.</param>
      ///<param name="inner">An nested exception.</param>
      public FeatureStoreSelectionException(string message, Exception inner) : base(message, inner) { }
      ///<summary>
      ///Constructor which implements the ISerializable contract.
      ///</summary>
      ///<param name="info">A serialization information instance.</param>
      ///<param name="context">A stream context instance.</param>
      protected FeatureStoreSelectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
   }

   /// <summary>
   /// Exception to be thrown if there are problems reading Keys from a DSP file.
   /// </summary>
   [Serializable]
   public class KeyStoreInitializationException : DatatStoreException
   {
      ///<summary>
      ///Default constructor
      ///</summary>
      public KeyStoreInitializationException() { }
      ///<summary>
      ///Constructor taking a message. 
      ///</summary>
      ///<param name="message">The exception message.</param>
      public KeyStoreInitializationException(string message) : base(message) { }
      ///<summary>
      ///Constructor taking a message and an nested exception.
      ///</summary>
      ///<param name="message">The exception message.</param>
      ///<param name="inner">An nested exception.</param>
      public KeyStoreInitializationException(string message, Exception inner) : base(message, inner) { }
      ///<summary>
      ///Constructor which implements the ISerializable contract.
      ///</summary>
      ///<param name="info">A serialization information instance.</param>
      ///<param name="context">A stream context instance.</param>
      protected KeyStoreInitializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
   }
}
