sealed class SByteHolder : ValueNode {
    private sbyte value;
    public SByteHolder() {
    }
    public sbyte GetSByte() {
        return this.value;
    }
    public void SetSByte(sbyte newValue) {
        this.value = newValue;
    }
    public override object GetValue() {
        return this.GetSByte();
    }
    public override void SetValue(object source) {
        if (source is byte) {
            this.SetSByte((sbyte)((byte)source));
        } else
            if (source is short) {
            this.SetSByte((sbyte)((short)source));
        } else
            if (source is int) {
            this.SetSByte((sbyte)((int)source));
        } else
            if (source is long) {
            this.SetSByte((sbyte)((long)source));
        } else
            if (source is ushort) {
            this.SetSByte((sbyte)((ushort)source));
        } else
            if (source is uint) {
            this.SetSByte((sbyte)((uint)source));
        } else
            if (source is ulong) {
            this.SetSByte((sbyte)((ulong)source));
        } else
            if (source is float) {
            this.SetSByte((sbyte)((float)source));
        } else
            if (source is double) {
            this.SetSByte((sbyte)((double)source));
        } else {
            this.SetSByte(global::System.Convert.ToSByte(source));
        }
    }
    public override ValueNode Clone() {
        SByteHolder temp = new SByteHolder();
        temp.SetSByte(this.value);
        temp.awi(this.awi());
        return temp;
    }
    public override int Kind() {
        return 4;
    }
    public override ValueNode AssignFrom(ValueNode source) {
        this.awi(source.awi());
        switch (source.Kind()) {
        case 19:
            this.SetSByte(global::System.Convert.ToSByte(((ByteHolder)source).bos()));
            break;
        case 4:
            this.SetSByte(((SByteHolder)source).GetSByte());
            break;
        case 22:
            this.SetSByte(global::System.Convert.ToSByte(((BoolHolder)source).GetEnum()));
            break;
        case 10:
            this.SetSByte((sbyte)((ByteNode)source).ByteValue());
            break;
        case 13:
            this.SetSByte((sbyte)((Int16Holder)source).bme());
            break;
        case 8:
            this.SetSByte((sbyte)((Int32Holder)source).bou());
            break;
        case 20:
            this.SetSByte((sbyte)((SingleHolder)source).vx());
            break;
        case 2:
            this.SetSByte((sbyte)((UInt32Holder)source).bjq());
            break;
        case 7:
            this.SetSByte((sbyte)((Int64Holder)source).je());
            break;
        case 11:
            this.SetSByte((sbyte)((UInt64Node)source).UInt64Value());
            break;
        case 5:
            this.SetSByte(global::System.Convert.ToSByte(((ObjectNode)source).Value()));
            break;
        case 15:
            this.SetSByte((sbyte)(int)(global::System.IntPtr)((IntPtrHolder)source).bpa());
            break;
        case 21:
            this.SetSByte((sbyte)((CharHolder)source).bjo());
            break;
        case 12:
            this.SetSByte((sbyte)((DecimalHolder)source).vr());
            break;
        default:
            throw new global::System.ArgumentOutOfRangeException();
        }
        return this;
    }
}
