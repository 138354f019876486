sealed class BoolHolder : ValueNode {
    private enum PlaceholderEnum : int {
        Value,
    }
    private global::System.Enum value;
    public BoolHolder(global::System.Enum initial) {
        this.value = initial ?? (global::System.Enum)BoolHolder.PlaceholderEnum.Value;
    }
    public global::System.Enum GetEnum() {
        return this.value;
    }
    public void SetEnum(global::System.Enum newValue) {
        if (newValue == null) {
            throw new global::System.ArgumentException();
        }
        this.value = newValue;
    }
    public override object GetValue() {
        return this.GetEnum();
    }
    public override void SetValue(object source) {
        this.SetEnum((global::System.Enum)global::System.Enum.Parse(this.GetEnum().GetType(), source.ToString()));
    }
    public override int Kind() {
        return 22;
    }
    public override ValueNode AssignFrom(ValueNode source) {
        this.awi(source.awi());
        switch (source.Kind()) {
        case 13:
            this.SetEnum((global::System.Enum)global::System.Enum.ToObject(this.value.GetType(), ((Int16Holder)source).bme()));
            break;
        case 8:
            this.SetEnum((global::System.Enum)global::System.Enum.ToObject(this.value.GetType(), ((Int32Holder)source).bou()));
            break;
        case 7:
            this.SetEnum((global::System.Enum)global::System.Enum.ToObject(this.value.GetType(), ((Int64Holder)source).je()));
            break;
        case 20:
            this.SetEnum((global::System.Enum)global::System.Enum.ToObject(this.value.GetType(), (long)((SingleHolder)source).vx()));
            break;
        case 2:
            this.SetEnum((global::System.Enum)global::System.Enum.ToObject(this.value.GetType(), ((UInt32Holder)source).bjq()));
            break;
        case 11:
            this.SetEnum((global::System.Enum)global::System.Enum.ToObject(this.value.GetType(), ((UInt64Node)source).UInt64Value()));
            break;
        case 4:
            this.SetEnum((global::System.Enum)global::System.Enum.ToObject(this.value.GetType(), ((SByteHolder)source).GetSByte()));
            break;
        case 10:
            this.SetEnum((global::System.Enum)global::System.Enum.ToObject(this.value.GetType(), ((ByteNode)source).ByteValue()));
            break;
        case 5:
            this.SetEnum((global::System.Enum)global::System.Enum.ToObject(this.value.GetType(), ((ObjectNode)source).Value()));
            break;
        case 22: {
                global::System.Type targetType = this.value.GetType();
                global::System.Enum other = ((BoolHolder)source).GetEnum();
                if (other.GetType() == targetType) {
                    this.SetEnum(other);
                    break;
                } else {
                    this.SetEnum((global::System.Enum)global::System.Enum.ToObject(targetType, other));
                    break;
                }
            }
        case 3:
        case 6:
        case 9:
        case 12:
        default:
            throw new global::System.ArgumentOutOfRangeException();
        }
        return this;
    }
    public override ValueNode Clone() {
        BoolHolder temp = new BoolHolder(this.value);
        temp.awi(this.awi());
        return temp;
    }
}
