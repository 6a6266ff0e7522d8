/*
 * Defines one preset SeqColumnTypeDescriptor per SeqDataType value, each pairing the type with a
 * fixed ColumnSize. The fields are static readonly, so they are built once, in textual order, when
 * the class is first used, and none can be reassigned. They are private and the class is not
 * partial, so only code inside this class can reach them.
 */
namespace Belverel.DataSync.Engine
{
    /// <summary>
    /// Type Description Helpers
    /// </summary>
    internal sealed class SeqTypeDescriptors
    {
        /// <summary>
        /// String, Char, Boolean, Int8, UInt32, UInt64, Guid, Enum, Xml and Image all get
        /// ColumnSize 0.
        /// </summary>
        private static readonly SeqColumnTypeDescriptor StringDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.String, ColumnSize = 0 };

        /// <summary>
        /// Int32 and Single share ColumnSize 1.
        /// </summary>
        private static readonly SeqColumnTypeDescriptor Int32Descriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Int32, ColumnSize = 1 };

        /// <summary>
        /// Int16 and UInt16 share ColumnSize 2.
        /// </summary>
        private static readonly SeqColumnTypeDescriptor Int16Descriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Int16, ColumnSize = 2 };

        /// <summary>
        /// Int64 and Decimal share ColumnSize 4.
        /// </summary>
        private static readonly SeqColumnTypeDescriptor Int64Descriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Int64, ColumnSize = 4 };

        private static readonly SeqColumnTypeDescriptor CharDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Char, ColumnSize = 0 };

        /// <summary>
        /// Byte, Double, Money, DateTime2 and DateTimeOffset share ColumnSize 8.
        /// </summary>
        private static readonly SeqColumnTypeDescriptor ByteDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Byte, ColumnSize = 8 };

        private static readonly SeqColumnTypeDescriptor BoolDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Boolean, ColumnSize = 0 };

        private static readonly SeqColumnTypeDescriptor SingleDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Single, ColumnSize = 1 };

        private static readonly SeqColumnTypeDescriptor DoubleDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Double, ColumnSize = 8 };

        private static readonly SeqColumnTypeDescriptor DecimalDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Decimal, ColumnSize = 4 };

        private static readonly SeqColumnTypeDescriptor UInt16Descriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.UInt16, ColumnSize = 2 };

        private static readonly SeqColumnTypeDescriptor Int8Descriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Int8, ColumnSize = 0 };

        private static readonly SeqColumnTypeDescriptor UInt32Descriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.UInt32, ColumnSize = 0 };

        private static readonly SeqColumnTypeDescriptor UInt64Descriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.UInt64, ColumnSize = 0 };

        /// <summary>
        /// UnknownType and DateTime share ColumnSize 16, the largest value in the set.
        /// </summary>
        private static readonly SeqColumnTypeDescriptor UnknownTypeDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.UnknownType, ColumnSize = 16 };

        private static readonly SeqColumnTypeDescriptor MoneyDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Money, ColumnSize = 8 };

        private static readonly SeqColumnTypeDescriptor DateTimeDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.DateTime, ColumnSize = 16 };

        private static readonly SeqColumnTypeDescriptor DateTime2Descriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.DateTime2, ColumnSize = 8 };

        private static readonly SeqColumnTypeDescriptor DateTimeOffsetDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.DateTimeOffset, ColumnSize = 8 };

        private static readonly SeqColumnTypeDescriptor GuidDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Guid, ColumnSize = 0 };

        private static readonly SeqColumnTypeDescriptor EnumDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Enum, ColumnSize = 0 };

        private static readonly SeqColumnTypeDescriptor XmlDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Xml, ColumnSize = 0 };

        private static readonly SeqColumnTypeDescriptor ImageDescriptor = new SeqColumnTypeDescriptor { DataType = SeqDataType.Image, ColumnSize = 0 };
    }
}
